/*
 * Method attribute carrying a section name, a command name and an authentication flag. A method
 * can have at most one, and overrides do not inherit it.
 */
namespace BelsaLor.Api.Was
{
    using System;

    using BelsaLor.Enums;

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class RestAttribute : Attribute
    {
        #region Constructors and Destructors

        /// <summary>
        /// useAuth defaults to true, so authentication is off only when false is passed.
        /// </summary>
        public RestAttribute(string section, string command, bool useAuth = true)
        {
            this.Section = section;
            this.Command = command;
            this.UseAuth = useAuth;
        }

        #endregion

        #region Public Properties

        public string Section { get; set; }

        public string Command { get; set; }

        public bool UseAuth { get; set; }

        #endregion
    }
}
