using Saxon.Impl.Helpers;
using System;

namespace Saxon.Eej.ee.trans {
    /**
     * Holder for a computation outcome, either with a result, or an exception
     *
     * @param <T> the type of result.
     */
    public class Outcome<T> {

        private T result;
        private Exception exception;

        public Outcome(T result) {
            this.result = result;
        }

        public Outcome(Exception exception) {
            this.exception = exception;
        }

        /// <summary>
        /// Success means a non-null result, so an Outcome built with a null result reports failure
        /// even though it has no exception.
        /// </summary>
        public bool isSuccess() {
            return result != null;
        }

        public T getResult() {
            return result;
        }

        public Exception getException() {
            return exception;
        }
    }
}
