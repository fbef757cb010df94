
namespace BelneLia.Ethylene.Downstream
{
}
