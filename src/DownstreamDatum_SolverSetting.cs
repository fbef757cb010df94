using System.Windows.Forms;

using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Regression.Objects;

namespace BelneLia.Ethylene.Downstream
{
}
