namespace LORRIRIA
{
    public class Result
    {
        public bool Status { get; set; }
        public string Error { get; set; }

        /// <summary>
        /// A new successful result on every read, so a caller changing it leaves the others alone.
        /// </summary>
        public static Result True
        {
            get { return new Result { Status = true }; }
        }

        /// <summary>
        /// Success or failure result with an optional error text.
        /// </summary>
        public static Result False(string error)
        {
            return new Result { Status = false, Error = error };
        }

        public static implicit operator bool(Result result)
        {
            // A null Result converts to false, so callers can test it directly.
            if (result == null)
                return false;
            return result.Status;
        }

        public static implicit operator Result(bool value)
        {
            return new Result {Status = value};
        }

        /// <summary>
        /// Converting a string gives a failed Result with that text as its error, so returning a
        /// message means failure.
        /// </summary>
        public static implicit operator Result(string value)
        {
            return Result.False(value);
        }
    }
}
