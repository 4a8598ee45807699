// Stand-in for Unity's UnityEngine.Debug and UnityEngine.LogType: prints to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            // Log, LogWarning and LogError pass an empty stack trace to logMessageReceived. Unity
            // fills it in for these types when stack trace logging is on.
            Write(LogType.Log, ToText(message), "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, ToText(message), "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, ToText(message), "");
        }

        public static void LogException(Exception exception)
        {
            string text = exception.GetType().Name + ": " + exception.Message;
            Write(LogType.Exception, text, exception.StackTrace ?? "");
        }

        static string ToText(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        static void Write(LogType type, string text, string stackTrace)
        {
            switch (type)
            {
                case LogType.Warning:
                    Console.WriteLine("Warning: " + text);
                    break;
                case LogType.Error:
                    Console.WriteLine("Error: " + text);
                    break;
                case LogType.Exception:
                    Console.WriteLine("Exception: " + text);
                    break;
                default:
                    Console.WriteLine(text);
                    break;
            }
            Application.RaiseLogMessage(text, stackTrace, type);
        }
    }
}
