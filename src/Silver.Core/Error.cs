/*
 * An Error carries one message; Errors is a serializable list of them, and LogErrors writes each
 * message to the console on its own line, in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace Silver.Core
{
    /// <summary>
    /// An error message
    /// </summary>
    [Serializable]
    public class Error
    {
        private string message = "";

        public Error(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return message; }
        }
    }

    /// <summary>
    /// The errors of an operation
    /// </summary>
    [Serializable]
    public class Errors : List<Error>
    {
        public void LogErrors()
        {
            foreach (Error error in this)
            {
                Console.WriteLine(error.Message);
            }
        }
    }
}
