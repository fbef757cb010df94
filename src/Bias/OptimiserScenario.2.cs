using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Optimisation;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.Bias
{
}
