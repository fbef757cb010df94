using System;

namespace BelneLia.Ethylene.Downstream.Optimisation
{
    /// <summary>
    /// A .Net wrapper for the instrinic BelneLia.ProcessTools.Maths.Target cancellation exception to allow catching exceptions outside the C++/Cli binding boundary.
    /// (Really only intended to avoid problems with debugging in VS, the function it provides is already provided by <see cref="OperationCanceledException"/>).
    /// 
    /// For situations where the code can be instrumented to avoiding catch mechanism in VS, this will not be needed and can be avoided by using <see cref="OperationCanceledException"/> directly.
    /// </summary>
    public class TargettingCancelledException : Exception
    {
    }
}
