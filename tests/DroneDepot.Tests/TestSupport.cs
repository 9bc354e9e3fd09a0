/*
 * Sends Console output to a writer owned by each test, so a test can assert on what the scripts
 * log, and reaches non-public instance fields and methods by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DroneDepot.Tests
{
    /// <summary>
    /// Captures what the scripts log, and reaches their private members as the engine does.
    /// </summary>
    public abstract class GeneratorTest
    {
        private const BindingFlags kMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly StringWriter logWriter = new StringWriter();

        protected GeneratorTest()
        {
            // xUnit makes a new instance for each test, so every test starts with an empty log;
            // Console output is process-wide, which is why tests run one at a time.
            Console.SetOut(logWriter);
        }

        protected string log => logWriter.ToString();

        protected void ClearLog()
        {
            logWriter.GetStringBuilder().Clear();
        }

        protected static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, kMembers).GetValue(target);
        }

        protected static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, kMembers).SetValue(target, value);
        }

        protected static T Call<T>(object target, string method, params object[] args)
        {
            // The overload is matched by the runtime types of the arguments, so a bool argument
            // finds a bool parameter.
            MethodInfo info = target.GetType().GetMethod(method, kMembers, args.Select(a => a.GetType()).ToArray());
            // DoNotWrapExceptions lets a failure inside the method surface as its own exception
            // rather than a TargetInvocationException.
            return (T)info.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
