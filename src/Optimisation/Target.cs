using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelneLia.ProcessTools.Maths;

namespace BelneLia.Ethylene.Downstream.Optimisation
{
    /// <summary>
    /// Provides access to a parameter indexed by the index of each variable or goal
    /// </summary>
    /// <typeparam name="TValue"></typeparam>
    public class TargettingParameter<TValue>
    {
        /// <summary>
        /// Called when the parameter is read
        /// </summary>
        public delegate TValue TargettingParameterGetDelegate(int index);
        /// <summary>
        /// Called when the parameter is written
        /// </summary>
        public delegate void TargettingParameterSetDelegate(int index, TValue value);

        private TargettingParameterGetDelegate _get;
        private TargettingParameterSetDelegate _set;

        /// <summary>
        /// Construct a new targetting parameter
        /// </summary>
        /// <param name="get"></param>
        /// <param name="set"></param>
        public TargettingParameter(TargettingParameterGetDelegate get, TargettingParameterSetDelegate set)
        {
            _get = get;
            _set = set;
        }

        /// <summary>
        /// Get or set the value of the parameter at <paramref name="index"/>
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public TValue this[int index]
        {
            get => _get(index);
            set => _set(index, value);
        }
    }

    /// <summary>
    /// Provides a C# wrapper for the BelneLia.ProcessTools.Maths target optimisation object
    /// </summary>
    public class Targetter
    {
        private class GoalData
        {
            internal object Key;
            internal object Tag;
            internal double Target;
            internal double Achieved;
            internal double Weight;
        }

        private BelneLia.ProcessTools.Maths.Target _target;
        private TargettingParameter<double> _minimum;
        private TargettingParameter<double> _maximum;
        private TargettingParameter<double> _final;
        private TargettingParameter<double> _initial;
        private TargettingParameter<ITargetValue> _variable;
        private TargettingParameter<ITargetValue> _goal;
        private TargettingParameter<double> _achieved;
        private TargettingParameter<double> _goalTarget;
        private TargettingParameter<double> _weight;

        private List<GoalData> _goals;
        private CalculateGoals _calculateGoals;

        /// <summary>
        /// The number of variables defines by <see cref="AddVariable(object, double, double)"/>
        /// </summary>
        public int VariableCount => _target.Variables.Count;
        /// <summary>
        /// The number of goals defines by <see cref="AddGoal(object, object, double)"/>
        /// </summary>
        public int GoalCount => _goals.Count;
        /// <summary>
        /// the number of calls to the <see cref="CalculateGoals"/> delegate
        /// </summary>
        public int CallCount => _target.CalculateCount;

        /// <summary>
        /// Accesses the minimum value of each variable index from 0 to <see cref="VariableCount"/> - 1. Must be smaller than the corresponding <see cref="Maximum"/>.
        /// </summary>
        public TargettingParameter<double> Minimum => _minimum;
        /// <summary>
        /// Accesses the maximum value of each variable index from 0 to <see cref="VariableCount"/> - 1. Must be larger than the corresponding <see cref="Minimum"/>.
        /// </summary>
        public TargettingParameter<double> Maximum => _maximum;
        /// <summary>
        /// Access the final value of each variable. After a call to <see cref="Execute(IWin32Window)"/> or <see cref="Execute()"/> represents the results of the optimiser. Before hand it can be set as needed such as to provide a reasonable initial value. 
        /// </summary>
        public TargettingParameter<double> Final => _final;
        /// <summary>
        /// Access the initial value of each variable.
        /// </summary>
        public TargettingParameter<double> Initial => _initial;
        /// <summary>
        /// Access the weight of each goal. If the weight is zero it is like turning a goal off because it will be ignored in the optimisation. If the optimisation is not succeeding, consider reducing the weight of unimportant goals.
        /// </summary>
        public TargettingParameter<double> Weight => _weight;
        /// <summary>
        /// Access the tag of each variable, this is whatever object is supplied as the tag in <see cref="AddVariable(object, double, double)"/>
        /// </summary>
        public TargettingParameter<ITargetValue> Variable => _variable;
        /// <summary>
        /// Access the achieved value of each goal. Each goal starts as NaN until a value is set by the <see cref="CalculateGoals"/> delegate.
        /// </summary>
        public TargettingParameter<double> Achieved => _achieved;
        /// <summary>
        /// Access the target value of each goal.
        /// </summary>
        public TargettingParameter<double> Target => _goalTarget;
        /// <summary>
        /// Access the tag of goal, this is whatever object is supplied as the tag in <see cref="AddGoal(object, object, double, double)"/>
        /// </summary>
        public TargettingParameter<ITargetValue> Goal => _goal;

        /// <summary>
        /// Get or set the maximum number of iterations the optimiser is allowed to take before giving up during <see cref="Execute(IWin32Window)"/> or <see cref="Execute()"/>.
        /// </summary>
        public int IterationLimit { get => _target.IterationLimit; set => _target.IterationLimit = value; }
        /// <summary>
        /// The number of iterators taken in the last call to <see cref="Execute(IWin32Window)"/> or <see cref="Execute()"/>.
        /// </summary>
        public int Iterations => _target.Iterations;
        /// <summary>
        /// Gets or sets the convergence tolerance used by <see cref="Execute(IWin32Window)"/> or <see cref="Execute()"/>.
        /// </summary>
        public double Tolerance { get => _target.Tolerance; set => _target.Tolerance = value; }

        /// <summary>
        /// A delegate to extract the latest goal values from the model, required for evaluation in the optimisation process
        /// </summary>
        public CalculateGoals CalculateGoals { get => _calculateGoals; set => _calculateGoals = value; }

        /// <summary>
        /// Constructs a new optimiser object
        /// </summary>
        public Targetter()
        {
            _target = new BelneLia.ProcessTools.Maths.Target();
            // This is the default convergence tolerance. Callers may override it through Tolerance
            // before Execute.
            _target.Tolerance = 0.0001;

            //
            // Bind delegates to allow access to the actual target values as parameters
            //
            _minimum = new TargettingParameter<double>((int index) => _target.Variables[index].Minimum , (int index, double value) => _target.Variables[index].Minimum = value);
            _maximum = new TargettingParameter<double>((int index) => _target.Variables[index].Maximum, (int index, double value) => _target.Variables[index].Maximum = value);
            _initial = new TargettingParameter<double>((int index) => _target.Variables[index].Initial, (int index, double value) => _target.Variables[index].Initial = value);
            _final = new TargettingParameter<double>((int index) => _target.Variables[index].Final, (int index, double value) => _target.Variables[index].Final = value);
            // The tag is stored as object, so reading it through Variable throws
            // InvalidCastException if AddVariable was given a tag that is not an ITargetValue.
            _variable = new TargettingParameter<ITargetValue>((int index) => (ITargetValue)_target.Variables[index].Tag, (int index, ITargetValue value) => _target.Variables[index].Tag = value);
            _goals = new List<GoalData>();

            // Goal accessors index by the order goals were added, not by Key. Index i is the i-th
            // AddGoal call.
            _achieved = new TargettingParameter<double>((int index) => _goals[index].Achieved, (int index, double value) => _goals[index].Achieved = value);
            _goalTarget = new TargettingParameter<double>((int index) => _goals[index].Target, (int index, double value) => _goals[index].Target = value);
            _weight = new TargettingParameter<double>((int index) => _goals[index].Weight, (int index, double value) => _goals[index].Weight = value);
            // As with Variable, reading Goal throws InvalidCastException when the tag supplied to
            // AddGoal is not an ITargetValue.
            _goal = new TargettingParameter<ITargetValue>((int index) => (ITargetValue)_goals[index].Tag, (int index, ITargetValue value) => _goals[index].Tag = value);

            //
            // Bind our delegates to the class delegates
            //
            _target.Progress = DoProgress;
            // The optimiser calls back into this instance for every evaluation and progress
            // report. Both delegates must stay bound for the life of the object.
            _target.Calculate = DoCalculate;
        }

        /// <summary>
        /// Called to register the minimum/maximum allowed values for each variable. The optimiser will ensure the final result is within these limits.
        /// </summary>
        /// <param name="tag">An object that represents the purpose of this variable, resolvable by the <see cref="CalculateGoals"/> delegate</param>
        /// <param name="minimum">This minimum value allowed for this variable</param>
        /// <param name="maximum">The maximum value allowed for this variable</param>
        public void AddVariable(object tag, double minimum, double maximum)
        {
            TargetVariable item = new TargetVariable(minimum, maximum);

            item.Tag = tag;

            // Variable index positions follow the order of these Add calls. The optimiser's
            // candidate array uses the same order.
            _target.Variables.Add(item);
        }

        /// <summary>
        /// Called to register the values we wish to achieve using the variables. Unless <see cref="AddVariable(object, double, double)"/> was used to provide minimum/maximum variables, goals created with this function can never be met
        /// </summary>
        /// <param name="key">A unique object that can be used to access the goal in <see cref="Weight"/>, <see cref="Target"/> or <see cref="Achieved"/></param>
        /// <param name="tag">An object that represents the meaningof this goal, resolvable in <see cref="CalculateGoals"/></param>
        /// <param name="target">The desired target of this goal</param>
        public void AddGoal(object key, object tag, double target)
        {
            // The default weight of 1.0 gives this goal equal importance with other default goals.
            AddGoal(key, tag, target, 1.0);
        }
        /// <summary>
        /// Called to register the values we wish to achieve using the variables. Unless <see cref="AddVariable(object, double, double)"/> was used to provide minimum/maximum variables, goals created with this function can never be met
        /// </summary>
        /// <param name="key">A unique object that can be used to access the goal in <see cref="Weight"/>, <see cref="Target"/> or <see cref="Achieved"/></param>
        /// <param name="tag">An object that represents the meaningof this goal, resolvable in <see cref="CalculateGoals"/></param>
        /// <param name="target">The desired target of this goal</param>
        /// <param name="weight">The relative importance of this goal</param>
        public void AddGoal(object key, object tag, double target, double weight)
        {
            GoalData item = new GoalData();

            item.Key = key;
            item.Tag = tag;
            // Achieved starts as NaN so that a goal the callback never fills stays visibly unset.
            // Such a goal turns the objective into NaN.
            item.Achieved = double.NaN;
            item.Target = target;
            item.Weight = weight;

            _goals.Add(item);
        }

        /// <summary>
        /// Called to indicate the progress of the optimisation, used to send events to the <see cref="ProgressForm"/> user interface
        /// </summary>
        public event TargettingProgressDelegate Progress;

        private void DoProgress(BelneLia.ProcessTools.Maths.Target target, int iterations, double objective, double[] variables)
        {
            // The handler returns false to ask for cancellation. Throwing from inside the
            // optimiser's progress callback is how that request unwinds the running optimisation.
            // With no handler attached, the run never stops from this side.
            if ((Progress != null) && (!Progress(this)))
                throw new TargettingCancelledException();
        }

        private static double Square(double x)
        {
            return x * x;
        }

        /// <summary>
        /// The optimiser passes candidate values here. They are copied into each variable's Final
        /// first, so the CalculateGoals callback can read the current candidate through Final. The
        /// callback must fill Achieved for every goal before this method sums them.
        /// </summary>
        private double DoCalculate(double[] variables)
        {
            //
            // Store the variables into the conversion object
            //
            for (int i = 0; i < variables.Length; i++)
                _target.Variables[i].Final = variables[i];

            //
            // Ask the owner to calulate the achieved goals
            //
            _calculateGoals(this);

            //
            // Evaluate the goal functions by summing the (weighted) square of the goals achieved
            // and returned the negative value (as the optimiser maximises rather than minimises)
            //
            double result = 0;

            // The objective is the sum of Weight × (Achieved − Target)². For example, achieved 10,
            // target 12 and weight 0.5 give 4 × 0.5 = 2. A zero weight removes a goal from the
            // sum. A goal left at NaN makes the whole sum NaN.
            for (int i = 0; i < GoalCount; i++)
                result += Square(Achieved[i] - Target[i]) * Weight[i];

            // The sum is negated because the optimiser maximises. The best possible result is 0,
            // reached when every weighted goal is met exactly.
            return -result;
        }

        /// <summary>
        /// Execute the optimisation process and determine the final values to be accessed in <see cref="Final"/>
        /// </summary>
        /// <param name="parent">The parent window to the <see cref="ProgressForm"/> user interface. May be null.</param>
        /// <returns></returns>
        public DialogResult Execute(IWin32Window parent)
        {
            using (ProgressForm dlg = new ProgressForm())
            {
                // The dialog is given this optimiser so it can run Execute and handle progress and
                // cancellation itself.
                dlg.SetOptimiser(this);

                // The returned DialogResult is the only outcome reported from this overload. The
                // using block disposes the form once it closes.
                return dlg.ShowDialog(parent);
            }
        }

        /// <summary>
        /// Execute the optimisation process and determine the final values to be accessed in <see cref="Final"/>
        /// </summary>
        /// <returns><b>true</b> on success, <b>false</b> in the case the process was cancelled.</returns>
        public bool Execute()
        {
            try
            {
                // Final holds the optimiser's result after this returns, whether or not the
                // tolerance was reached within IterationLimit.
                _target.Execute();
            }
            catch (OperationCanceledException)
            {
            	//
            	// Cancelled is an acceptable exception
            	//
            	return false;
            }
            catch
            {
            	// A bare throw rethrows other failures with their original stack trace.
            	throw;
            }
            return true;
        }
    }
}
