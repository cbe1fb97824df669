/*
 * Runs the Body activity and, when it faults, records the exception, runs ExceptionHandler, then
 * evaluates ExitCondition to decide whether to run Body again. Control loops Execute,
 * ActivateBody, OnCompleted (after OnFaulted on a fault), OnHandlingCompleted,
 * OnConditionCompleted and back to ActivateBody. The per-instance variables _executionFailed and
 * _attempIndex carry state across these callbacks. Result becomes true when an attempt finishes
 * without a fault, and false when the retries stop.
 */
using System;
using System.Activities;
using System.Activities.Statements;
using System.ComponentModel;
using Valnonex.Workflows.Activities;

namespace Valnonex.Workflows.Activities
{
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Text;

    [DisplayName("Error Handler")]
    public class ErrorHandler : NativeActivity
    {
        /// <summary>
        /// Used when AttempsCount is below 1, so 0 or -3 both allow at most five Body runs.
        /// </summary>
        private const int _defaultAttemptsCount = 5;
        private readonly Variable<bool> _executionFailed = new Variable<bool>("FailedOnExecution", false);
        /// <summary>
        /// Counts Body runs. ActivateBody increments it before scheduling, so the first run sees 1.
        /// </summary>
        private readonly Variable<int> _attempIndex = new Variable<int>("AttemptIndex", 0);
        
        public ErrorHandler()
        {
            this.DisplayName = "Error Handler";

            Body = new Flowchart();
            ExceptionHandler = new Flowchart();
        }

        [Browsable(false)]
        public Activity Body { get; set; }

        [Browsable(false)]
        public Activity ExceptionHandler { get; set; }

        [RequiredArgument]
        [DisplayName("Exit Condition")]
        public Activity<bool> ExitCondition { get; set; }

        [DisplayName("Attempts Count")]
        [DefaultValue(_defaultAttemptsCount)]
        public InArgument<int> AttempsCount { get; set; }

        [Category("Output")]
        public OutArgument<Exception> Exception { get; set; }

        [DisplayName("Exception Message")]
        [Description("Returns the full message of the Exception thrown during Body execution")]
        [Category("Output")]
        public OutArgument<string> ExceptionMessage { get; set; }

        [Category("Output")]
        [DisplayName("Execution Result")]
        [Description("Indicates whether Body has been executed successfully")]
        public OutArgument<bool> Result { get; set; }
        

        protected override void Execute(NativeActivityContext context)
        {
            ActivateBody(context);
        }

        private void OnFaulted(NativeActivityFaultContext faultContext, Exception propagatedException, ActivityInstance propagatedFrom)
        {
            if (propagatedException != null)
            {
                // Builds one Type/Message/Stack block per exception in the InnerException chain,
                // outermost first. A wrapper with one inner exception gives two blocks.
                var exceptionMessage = new StringBuilder();

                for (var exception = propagatedException; exception != null; exception = exception.InnerException)
                {
                    exceptionMessage.AppendFormat("Type: {0}\r\nMessage: {1}\r\nStack: \r\n{2}\r\n", exception.GetType().FullName, exception.Message, exception.StackTrace);
                }

                string exceptionDump = exceptionMessage.ToString();

                LogManager.Log.Info("Exception was thrown in ErrorHandler Activity Body. {0}", propagatedException.Message);

                try
                {
                    // If BinaryFormatter cannot serialize the exception, the catch below replaces
                    // it with a plain Exception whose message is the full dump, so the Exception
                    // output only gets a value that passes this check.
                    var serializationTest = new BinaryFormatter();
                    serializationTest.Serialize(new System.IO.MemoryStream(), propagatedException);
                }
                catch
                {
                    LogManager.Log.Warning("The original exception thrown in ErrorHandler Actibity is not serializable and was converted to System.Exception");
                    propagatedException = new Exception(exceptionDump);
                }

                Exception.Set(faultContext, propagatedException);
                ExceptionMessage.Set(faultContext, exceptionDump);
            }

            // Marking the fault handled stops it from propagating past this activity. Cancelling
            // Body then leads to OnCompleted, where the flag set next sends control to
            // ExceptionHandler instead of setting Result.
            faultContext.HandleFault();
            faultContext.CancelChild(propagatedFrom);
            _executionFailed.Set(faultContext, true);
        }

        private void OnCompleted(NativeActivityContext context, ActivityInstance completedInstance)
        {
            // When this activity itself is being cancelled, neither the handler nor Result is
            // touched.
            if (context.IsCancellationRequested) return;

            var excecutionFailed = _executionFailed.Get(context);

            if (excecutionFailed)
            {
				context.ScheduleActivity(ExceptionHandler, OnHandlingCompleted);
			}
            else
            {
                Result.Set(context, true);
            }
        }

        private void OnHandlingCompleted(NativeActivityContext context, ActivityInstance completedInstance)
        {
            if (context.IsCancellationRequested) return;

            if (ExitCondition != null)
            {
                context.ScheduleActivity(ExitCondition, OnConditionCompleted);
            }
        }

        private void OnConditionCompleted(NativeActivityContext context, ActivityInstance completedInstance, bool result)
        {
            if (!context.IsCancellationRequested)
            {
                int attempsCount = AttempsCount.Get(context);
                // Example with AttempsCount 3: after the third failure the index is 3, which is
                // not below 3, so Result is false. A true ExitCondition stops the retries at any
                // attempt and also sets Result to false.
                attempsCount = attempsCount < 1 ? _defaultAttemptsCount : attempsCount;

                if (!result && _attempIndex.Get(context) < attempsCount)
                {
                    ActivateBody(context);
                }
                else
                {
                    Result.Set(context, false);
                }
            }
        }

        private void ActivateBody(NativeActivityContext context)
        {
            // Clears the outputs of an earlier failed attempt so that a later success leaves no
            // stale exception behind.
            Exception.Set(context, null);
            ExceptionMessage.Set(context, null);
            _attempIndex.Set(context, _attempIndex.Get(context) + 1);
            _executionFailed.Set(context, false);
            context.ScheduleActivity(Body, OnCompleted, OnFaulted);
        }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            // Implementation variables give each running instance its own flag and counter, which
            // callers cannot see.
            metadata.AddImplementationVariable(_executionFailed);
            metadata.AddImplementationVariable(_attempIndex);
            metadata.AddChild(Body);
            base.CacheMetadata(metadata);
        }
    }
}
