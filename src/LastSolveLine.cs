namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Components of a line in a nonlinear solve
    /// </summary>
    class LastSolveLine
    {
        /// <summary>
        /// Plain data holder; a new line has an empty prompt and zero value and scale, so its
        /// contribution is zero.
        /// </summary>
        private string _prompt;
        /// <summary>
        /// Prompt of the variable for this line in the report
        /// </summary>
        public string Prompt
        {
            get { return _prompt; }
            set { _prompt = value; }
        }

        private double _value;
        /// <summary>
        /// Value that determines either the last variable or the contribution.
        /// </summary>
        public double Value
        {
            get { return _value; }
            set { _value = value; }
        }

        private double _scale;
        /// <summary>
        /// Multiplier used on value to be converted into a contribution.
        /// </summary>
        public double Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        /// <summary>
        /// Compound getter that handles the figuring out the contribution.
        /// </summary>
        public double Contribution 
        { 
            // Worked out afresh on each read, so changing Value or Scale changes it. A value of
            // 0.5 with scale 4 gives a contribution of 2.
            get { return _value * _scale; }
        }
    }
}
