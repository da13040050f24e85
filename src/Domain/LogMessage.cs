/*
 * Flat log record that DefaultLogService.Log builds and RuntimeErrorRepository.Log sends to a
 * stored procedure, each property going to one parameter.
 */
using System;

namespace GALBENO.Signup.Core.Domain
{
    public class LogMessage
    {
        public string Description { get; set; }
        public string Path { get; set; }
        public int UserID { get; set; }
        public string ObjectPath { get; set; }
        public string ErrorMethod { get; set; }
        public string Comment { get; set; }
        public string HelpLink { get; set; }
        public string Source { get; set; }
        public string StackTrace { get; set; }
        public string MethodAttributes { get; set; }
        public string MethodParameters { get; set; }
        public string Target { get; set; }
        public string Guid { get; set; }
        /// <summary>
        /// IsClass and IsComObject are sent to the database as the text "True" or "False".
        /// </summary>
        public bool IsClass { get; set; }
        public bool IsComObject { get; set; }
        public string Namespace { get; set; }
        public string Fqn { get; set; }
        public string Assembly { get; set; }
        public string BaseType { get; set; }
        /// <summary>
        /// DefaultLogService sets "Error" when the request carries an exception, otherwise "Info".
        /// </summary>
        public string Level { get; set; }
    }
}
