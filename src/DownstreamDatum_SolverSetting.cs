

namespace BelneLia.Ethylene.Downstream
{
}
