namespace LORRIRIA.TradeScript
{
    public class ValidationResult
    {
        public bool IsValid { get; set; }

        /// <summary>
        /// What is wrong and where, e.g. "Expected ')' but found end of script at line 1, column
        /// 22"; empty for a valid script.
        /// </summary>
        public string FullErrorMessage { get; set; }
    }

    /// <summary>
    /// Checks a script without running it: its syntax, and that every name, function and
    /// argument is one the engine knows.
    /// </summary>
    public class Validator
    {
        /// <summary>
        /// The script comes back without the blanks around it.
        /// </summary>
        public ValidationResult ExtendValidate(ref string script)
        {
            script = (script ?? string.Empty).Trim();
            try
            {
                new Evaluator(null).Check(new Parser(script).Parse());
                return new ValidationResult { IsValid = true, FullErrorMessage = string.Empty };
            }
            catch (ScriptException e)
            {
                return new ValidationResult { IsValid = false, FullErrorMessage = e.Message };
            }
        }
    }
}
