// Stand-in for the maker's utility library (CommonLibrary): the result type that services return.
using System;

namespace CommonLibrary.Exceptions
{
    public class Result
    {
        protected Result(bool isSuccess, string error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public string Error { get; }

        public static Result Ok() => new Result(true, null);

        public static Result Fail(string error) => new Result(false, error);

        public static Result<T> Ok<T>(T value) => new Result<T>(value, true, null);

        public static Result<T> Fail<T>(string error) => new Result<T>(default(T), false, error);

        public Result OnSuccess(Action action)
        {
            if (IsSuccess)
            {
                action();
            }
            return this;
        }

        public Result OnFailure(Action<string> action)
        {
            if (IsFailure)
            {
                action(Error);
            }
            return this;
        }
    }

    public class Result<T> : Result
    {
        internal Result(T value, bool isSuccess, string error) : base(isSuccess, error)
        {
            Value = value;
        }

        public T Value { get; }

        public Result<T> OnSuccess(Action<T> action)
        {
            if (IsSuccess)
            {
                action(Value);
            }
            return this;
        }

        public new Result<T> OnFailure(Action<string> action)
        {
            base.OnFailure(action);
            return this;
        }
    }
}
