using System;
using System.Diagnostics;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Resources;

namespace LotusNotesAgent
{
    /// <summary>
    /// Helper class to validate inputs as email account or as domain
    /// </summary>
    internal static class ValidationPattern
    {
        /// <summary>
        /// Local part must start and end with a letter or digit, separators single; the top-level
        /// label is 2 to 17 letters or digits.
        /// </summary>
        internal static readonly string ValidEmailPattern = @"^([0-9a-zA-Z]([\+\-_\.][0-9a-zA-Z]+)*)+@(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]*\.)+[a-zA-Z0-9]{2,17})$";
        internal static readonly string ExtentedValidEmailPattern = @"^([0-9a-zA-Z]([\+\-_\.\&\'][0-9a-zA-Z]*)*)+@(([0-9a-zA-Z][-\w]*[0-9a-zA-Z]*\.)+[a-zA-Z0-9]{2,17})$";
        internal static readonly string ValidDomainNamePattern = @"^@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]*\.)+[a-zA-Z0-9]{2,17}$";
    }

    [Serializable]
    public class SYDEDEXMailAddress
    {
        #region Variables
        /// <summary>
        /// Email validation regular expression
        /// </summary>
        /// <value>Compiled Regex Expression</value>
        private static Regex ValidEmailRegex = CreateValidEmailRegex();

        /// <summary>
        /// Domain Name validation regular expression
        /// </summary>
        /// <value>Compiled Regex Expression</value>
        private static Regex ValidDomainNameRegex = CreateValidDomainNameRegex();
        #endregion

        /// <summary>
        /// Class constructor without any initialization
        /// </summary>
        public SYDEDEXMailAddress()
        {
        }

        /// <summary>
        /// Class constructor initializing the name and email address properties
        /// </summary>
        /// <param name="name"></param>
        /// <param name="mail"></param>
        public SYDEDEXMailAddress(string name, string mail)
        {
            this.Name = name;
            this.Mail = mail;
        }


        public string Name { get; set; }

        public string Mail { get; set; }

        /// <summary>
        /// Creates email regular expression with defined validation pattern
        /// </summary>
        /// <returns>Regular Expression for Validation of Email</returns>
        private static Regex CreateValidEmailRegex()
        {
            // ExplicitCapture drops the unnamed groups since only a yes or no match is needed.
            return new Regex(ValidationPattern.ValidEmailPattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        }

        /// <summary>
        /// Creates extended email regular expression with defined extended validation pattern
        /// </summary>
        /// <returns>Regular Expression for Validation of Email</returns>
        public static Regex CreateExtentedValidEmailRegex()
        {
            return new Regex(ValidationPattern.ExtentedValidEmailPattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        }


        /// <summary>
        /// Creates domain name regular expression with defined validation pattern
        /// </summary>
        /// <returns>Regular Expression for Validation of Domain Name</returns>
        private static Regex CreateValidDomainNameRegex()
        {
            return new Regex(ValidationPattern.ValidDomainNamePattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        }

        /// <summary>
        /// Validates an email address.
        /// </summary>
        /// <param name="emailAddress">Email address to validate</param>
        /// <returns>True for valid email address, false for invalid email address</returns>
        public static bool EmailIsValid(string emailAddress)
        {
            if (ValidEmailRegex == null)
            {
                ValidEmailRegex = CreateValidEmailRegex();
            }
            // A null input makes IsMatch throw.
            return ValidEmailRegex.IsMatch(emailAddress);
        }

        /// <summary>
        /// Validates an email address with a custom regular expression
        /// </summary>
        /// <param name="emailAddress">Email address to check validation</param>
        /// <param name="pattern">Custom regular expression to use for the validation</param>
        /// <returns></returns>
        public static bool EmailIsValidWithExtentedRegex(string emailAddress, Regex pattern)
        {
            // The caller provides the pattern, typically from CreateExtentedValidEmailRegex.
            return pattern.IsMatch(emailAddress);
        }

        /// <summary>
        /// Validates a domain name.
        /// </summary>
        /// <param name="domainName">Domain name to validate</param>
        /// <returns>True for valid domain name, false for invalid domain name</returns>
        public static bool DomainNameIsValid(string domainName)
        {
            if (ValidDomainNameRegex == null)
            {
                ValidDomainNameRegex = CreateValidDomainNameRegex();
            }
            return ValidDomainNameRegex.IsMatch(domainName);
        }

        /// <summary>
        /// Lower-cases and strips quotes, double angle brackets, "mailto:", semicolons, colons,
        /// apostrophes and CRLF. Throws on null.
        /// </summary>
        private static string FormatMail(string email)
        {
            email = email.ToLower();
            // Colons are removed after "mailto:", so any colon left in the value is also dropped.
            return email.Replace("\"", "").Replace("<<", "").Replace(">>", "").Replace("mailto:", "").Replace(";", "")
                  .Replace(":", "").Replace("'", "").Replace("\r\n", "");
        }

        /// <summary>
        /// Never returns null; unparseable input becomes an address whose Name is the cleaned input
        /// and whose Mail is empty.
        /// </summary>
        public static SYDEDEXMailAddress GetMailUser(string email)
        {
            email = FormatMail(email);
            var name = "";
            var mail = "";
            // Email already have the format DisplayName <email@domain.ext>
            try
            {
                MailAddress mailAddress = new MailAddress(email);
                name = mailAddress.DisplayName;
                mail = mailAddress.Address;
            }
            catch (Exception ex)
            {
                // Parse failures are logged only; the fallback below handles them.
                Trace.WriteLine("An error occured during email parsing of value " + email);
                Trace.WriteLine(ex.ToString());
            }
            // Email is not valid, try another formating
            if (string.IsNullOrEmpty(mail) && string.IsNullOrEmpty(name))
            {
                name = email;
            }
            // Runs the cleanup a second time on the parsed parts.
            return new SYDEDEXMailAddress(FormatMail(name), FormatMail(mail));
        }
        public override string ToString()
        {
            return string.Format("{0} \"{1}\"", this.Mail, this.Name);
        }
    }




}
