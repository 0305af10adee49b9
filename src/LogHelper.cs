/*
 * Wraps log4net's LogManager so each class gets a logger named after its type.
 */
using log4net;
using log4net.Config;
using System;

namespace TeachClient
{
    public class LogHelper
    {
        public static ILog GetLogger(Type t)
        {
            return log4net.LogManager.GetLogger(t);
        }
    }
}
