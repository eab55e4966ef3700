/*
 * Sends account confirmation and password-reset e-mails, and decides on, starts and checks
 * SMS-based two-step verification for a user session. UserManager fills HTML template files by
 * replacing placeholder tokens, or falls back to plain text when no template is found, then sends
 * the message over SMTP with settings looked up by solution name. Its send methods catch
 * exceptions, record them in Errors and return false. UserVerification reads the session user's
 * credential values to tell whether verification is enabled, needs activation or needs a code.
 * StartVerification stores a VerificationSMS factor holding a hashed code in the session, and
 * Verify later finds that factor by identifier and checks the submitted VerificationSMSData
 * against it; each factor expires 600 seconds after it is created.
 */
using Silver.BusinessControllers;
using Silver.BusinessEntities;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace Silver.Application
{

    #region Class: UserManager

    /// <summary>
    /// Class to let a user confirm(e-mail) his/her account
    /// </summary>
    public class UserManager
    {

        #region Constructors
        
        /// <summary>
        /// UserManager constructor
        /// </summary>
        /// <param name="applicationConfiguration">Application configuration</param>
        /// <param name="solutionName">The current solution name</param>
        /// <param name="applicationFolder">The application root folder</param>
        /// <param name="applicationBaseURL">The application base url (http or https)</param>
        public UserManager(SilverApplicationConfiguration applicationConfiguration, string solutionName, string applicationFolder, string applicationBaseURL)
        {
            // Only stores the arguments: solutionName picks the configuration used by
            // SendConfirmationMessage, while applicationFolder and applicationBaseURL feed the
            // template paths and the links in the message bodies.
            this.applicationConfiguration = applicationConfiguration;
            this.solutionName = solutionName;
            this.applicationFolder = applicationFolder;
            this.applicationBaseURL = applicationBaseURL;
        }


        #endregion Constructors
        
        
        #region Public methods

        /// <summary>
        /// Send a email to let a user confirm his/her account.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="emailTo"></param>
        /// <param name="emailCC"></param>
        /// <param name="emailBCC"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool SendConfirmationMessage(string subject, string emailTo, string emailCC, string emailBCC, string username, string password)
        {
            bool mailSent = false;

            try
            {
                // Looks up the solution named in the constructor; if none matches the result is
                // null, the next line throws, and the catch below turns that into an Error entry
                // and a false return.
                SilverSolutionConfiguration solutionConfiguration = applicationConfiguration.Solutions.Find(p => p.Name == solutionName);

                using MailMessage mailMessage = new(solutionConfiguration.MailFromAddress, emailTo);

                mailMessage.Subject = "Account created";
                mailMessage.Subject = subject;
                // Built from the solution's confirmation template with the user name and password
                // substituted in; see ConfirmationMessageBody.
                mailMessage.Body = this.ConfirmationMessageBody(solutionConfiguration, emailTo, username, password);
                mailMessage.IsBodyHtml = true;

                // Null or empty CC and BCC values are skipped so no blank recipient is added.
                if (emailCC != null && emailCC.Length > 0)
                {
                    mailMessage.CC.Add(emailCC);
                }

                if (emailBCC != null && emailBCC.Length > 0)
                {
                    mailMessage.Bcc.Add(emailBCC);
                }

                // This instance only ever adds to errors and never clears them, so after any
                // earlier failure this check is false and later calls return false without
                // sending.
                if (this.errors.Count == 0)
                {
                    // Send email
                    //
                    using SmtpClient smtpClient = new(solutionConfiguration.SmtpServerAddress, solutionConfiguration.SmtpServerPort);
                    // SSL and credentials come from the same solution configuration as the sender
                    // address.
                    smtpClient.EnableSsl = solutionConfiguration.EnableSSL;
                    smtpClient.Credentials = new NetworkCredential(solutionConfiguration.SmtpServerUsername, solutionConfiguration.SmtpServerPassword, solutionConfiguration.SmtpServerUserDomain);
                    smtpClient.Send(mailMessage);

                    // Set only after Send returns normally; an exception from Send goes to the
                    // catch with mailSent still false.
                    mailSent = true;
                }
            }
            catch (Exception e)
            {
                // Keeps the exception message, prefixed with "Error: ", so callers can read the
                // cause from Errors.
                this.errors.Add(new Error("Error: " + e.Message));

                mailSent = false;
            }

            return mailSent;
        }

        /// <summary>
        /// Sent the reset password message
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="userKeyID"></param>
        /// <param name="resetGuid"></param>
        /// <param name="userName"></param>
        /// <param name="solutionName"></param>
        /// <param name="userHostAdress"></param>
        /// <returns></returns>
        public bool SendResetPasswordMessage(string emailAddress, string userKeyID, Guid resetGuid, string userName, string solutionName, string userHostAdress)
        {
            bool success = false;

            try
            {
                // Every string argument except userHostAdress arrives encrypted with this key
                // derived from resetGuid; the caller must have used the same derivation, or
                // decryption fails and the catch records a generic error.
                string encryptionKey = SecurityUtils.GenerateKey(resetGuid, 1);
                // userKeyID must decrypt to text that Guid.Parse accepts; otherwise the exception
                // ends the method through the catch with success false.
                Guid userID = Guid.Parse(SecurityUtils.Decrypt(userKeyID, encryptionKey));

                userName = SecurityUtils.Decrypt(userName, encryptionKey);

                emailAddress = SecurityUtils.Decrypt(emailAddress, encryptionKey);
                // The parameter solutionName shadows the field, so from here on the decrypted
                // value, not the constructor's solution name, selects the configuration and fills
                // the message.
                solutionName = SecurityUtils.Decrypt(solutionName, encryptionKey);

                SilverSolutionConfiguration solutionConfiguration = applicationConfiguration.Solutions.Find(p => p.Name == solutionName);

                // The solution's own SMTP settings are used only when the solution exists and
                // names a server; otherwise the application-wide SilverUserManagement settings are
                // tried.
                if (solutionConfiguration != null && solutionConfiguration.SmtpServerAddress.Length > 0)
                {
                    using MailMessage mailMessage = new MailMessage(solutionConfiguration.MailFromAddress, emailAddress);

                    mailMessage.Subject = "Reset password";
                    // The body carries a reset link built from the decrypted user ID and
                    // resetGuid.
                    mailMessage.Body = this.ResetPasswordMessageBody(userID, resetGuid, userName, solutionName, userHostAdress);
                    mailMessage.IsBodyHtml = true;

                    using SmtpClient smtpClient = new SmtpClient(solutionConfiguration.SmtpServerAddress, solutionConfiguration.SmtpServerPort);
                    smtpClient.EnableSsl = solutionConfiguration.EnableSSL;
                    smtpClient.Credentials = new NetworkCredential(solutionConfiguration.SmtpServerUsername, solutionConfiguration.SmtpServerPassword, solutionConfiguration.SmtpServerUserDomain);

                    smtpClient.Send(mailMessage);

                    success = true;
                }
                else
                {
                    // When neither the solution nor the user management settings name an SMTP
                    // server, nothing is sent and an error is recorded.
                    if (this.applicationConfiguration.SilverUserManagement.SmtpServerAddress.Length > 0)
                    {
                        SilverUserManagement userManagement = this.applicationConfiguration.SilverUserManagement;

                        using MailMessage mailMessage = new MailMessage(userManagement.MailFromAddress, emailAddress);

                        mailMessage.Subject = "Reset password";
                        // ResetPasswordMessageBody looks the solution up again by name; if it is
                        // missing, the plain-text body with the bare link is used.
                        mailMessage.Body = this.ResetPasswordMessageBody(userID, resetGuid, userName, solutionName, userHostAdress);
                        mailMessage.IsBodyHtml = true;

                        using SmtpClient smtpClient = new SmtpClient(userManagement.SmtpServerAddress, userManagement.SmtpServerPort);
                        smtpClient.EnableSsl = userManagement.EnableSSL;
                        smtpClient.Credentials = new NetworkCredential(userManagement.SmtpServerUsername, userManagement.SmtpServerPassword, userManagement.SmtpServerUserDomain);

                        smtpClient.Send(mailMessage);

                        success = true;
                    }
                    else
                    {
                        this.errors.Add(new Error("There's a problem with our Email Server. Please try again later."));
                    }
                }
            }
            catch (Exception)
            {
                // The exception itself is dropped; only a generic message reaches Errors, whether
                // decryption, parsing, lookup or sending failed.
                this.errors.Add(new Error("An error occured on our Email Server. Please try again later."));
            }

            // True only after one of the two Send calls returned normally.
            return success;
        }

        #endregion Public methods


        #region Public properties
        
        /// <summary>
        /// Returns the live list this instance appends to; nothing here clears it, so it holds the
        /// errors of every earlier call.
        /// </summary>
        public Errors Errors
        {
            get
            {
                return this.errors;
            }
        }

        #endregion Public properties
        
        


        #region Private methods

        /// <summary>
        /// Builds the HTML confirmation body from
        /// applicationFolder/Xml/EmailTemplates/&lt;ConfirmationEmailTemplate&gt;, replacing each
        /// placeholder token, and falls back to one plain sentence when no template is configured
        /// or the file does not exist.
        /// </summary>
        private string ConfirmationMessageBody(SilverSolutionConfiguration solutionConfig, string email, string username, string password)
        {
            string strMessageBody = "";
            string emailTemplateFileName = "";

            if (solutionConfig != null && solutionConfig.ConfirmationEmailTemplate.Length > 0)
            {
                emailTemplateFileName = Path.Combine(applicationFolder, "Xml", "EmailTemplates", solutionConfig.ConfirmationEmailTemplate);
            }

            // Links and images sit below <base>/Portal: the main page becomes
            // <base>/Portal/SilverSolutionPage.aspx and images resolve under
            // <base>/Portal/images/.
            string relativePath = "Portal";

            // Read email template
            //
            if (emailTemplateFileName.Length > 0 && File.Exists(emailTemplateFileName))
            {
                String htmlBody = "";
                using (StreamReader htmlFile = File.OpenText(emailTemplateFileName))
                {
                    // Reads the whole template into memory; the reader is disposed before the
                    // replacements run.
                    htmlBody = htmlFile.ReadToEnd();
                }

                htmlBody = htmlBody.Replace("[<[PortalMainPage]>]", applicationBaseURL + "/" + relativePath + "/SilverSolutionPage.aspx");
                htmlBody = htmlBody.Replace("[<[ImagePath]>]", applicationBaseURL + "/" + relativePath + "/images/");
                // Fills in the server's local time, formatted as dd-MM-yyyy HH:mm.
                htmlBody = htmlBody.Replace("[<[Created]>]", DateTime.Now.ToString("dd-MM-yyyy HH:mm"));
                htmlBody = htmlBody.Replace("[<[UserName]>]", username);
                htmlBody = htmlBody.Replace("[<[ShortUserName]>]", username.Replace(solutionConfig.Name + "\\", ""));
                // The password is inserted exactly as it was passed in.
                htmlBody = htmlBody.Replace("[<[Password]>]", password);

                strMessageBody = htmlBody;
            }
            else
            {
                strMessageBody = "Your user account is created. ";
            }

            return strMessageBody;
        }

        /// <summary>
        /// Builds the reset-password body for the named solution from
        /// applicationFolder/EmailTemplates/&lt;LostPasswordEmailTemplate&gt;, or a plain sentence
        /// with the link when no template is configured or found.
        /// </summary>
        private string ResetPasswordMessageBody(Guid userID, Guid resetGuid, string userName, string solutionName, string userHostAddress)
        {
            string messageBody = "";
            string emailTemplateFileName = "";

            SilverSolutionConfiguration solutionConfig = this.applicationConfiguration.Solutions.Find(p => p.Name == solutionName);

            if (solutionConfig != null && solutionConfig.LostPasswordEmailTemplate.Length > 0)
            {
                emailTemplateFileName = Path.Combine(this.applicationFolder, "EmailTemplates", solutionConfig.LostPasswordEmailTemplate);
            }

            // Example: base <base> gives <base>/resetpassword?UserId=<user guid>&Guid=<reset
            // guid>, each GUID in its default hyphenated string form.
            string strResetPasswordURL = this.applicationBaseURL + "/resetpassword?UserId=" + userID.ToString() + "&Guid=" + resetGuid.ToString();

            // Read email template
            //
            if (emailTemplateFileName.Length > 0 && File.Exists(emailTemplateFileName))
            {
                String htmlBody = "";
                using (StreamReader htmlFile = File.OpenText(emailTemplateFileName))
                {
                    htmlBody = htmlFile.ReadToEnd();
                }

                // Unlike the confirmation template, base and image paths here sit directly under
                // applicationBaseURL, with no Portal segment.
                htmlBody = htmlBody.Replace("[<[BasePath]>]", this.applicationBaseURL);
                htmlBody = htmlBody.Replace("[<[ImagePath]>]", this.applicationBaseURL + "/images/");
                htmlBody = htmlBody.Replace("[<[SolutionName]>]", solutionName);
                htmlBody = htmlBody.Replace("[<[UserName]>]", userName);
                // Same prefix stripping as in the confirmation body, using the decrypted solution
                // name.
                htmlBody = htmlBody.Replace("[<[ShortUserName]>]", userName.Replace(solutionName + "\\", ""));
                htmlBody = htmlBody.Replace("[<[ConfirmationLink]>]", strResetPasswordURL);
                // ClientIP is filled with the host address the caller supplied, unchanged.
                htmlBody = htmlBody.Replace("[<[ClientIP]>]", userHostAddress);

                messageBody = htmlBody;
            }
            else
            {
                // Even without a template, the plain-text body still carries the full reset URL.
                messageBody = "Please reset your password by pointing your webbrowser to the following address: " + strResetPasswordURL;
            }

            return messageBody;
        }

        #endregion Private methods
        
        
        #region Private members

        private SilverApplicationConfiguration applicationConfiguration;
        private string solutionName;
        private string applicationFolder;
        private string applicationBaseURL;
        private Errors errors = new Errors();

        #endregion Private members

    }

    #endregion Class: UserManager

    #region Class: UserVerification
    /// <summary>
    /// Handles user verification options
    /// </summary>
    public class UserVerification
    {
        #region Constructors

        /// <summary>
        /// Keeps only the configuration; each check looks up the session's current solution in it
        /// again on every call.
        /// </summary>
        public UserVerification(SilverApplicationConfiguration applicationConfiguration)
        {
            this.applicationConfiguration = applicationConfiguration;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Check for user verifications
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public bool Enabled(SilverUserSession userSession)
        {
            // Example: a non-anonymous session whose InitialUser equals CurrentUser, in a solution
            // with a Main Twilio domain and method "O", gives true; method "N" or no Main Twilio
            // domain gives false.
            bool enabled = false;

            // Only if an normal user is logged in
            if (userSession.InitialUser == userSession.CurrentUser && userSession.IsAnonymous == false)
            {
                // Get the solution configuration
                SilverSolutionConfiguration solutionConfiguration = applicationConfiguration.Solutions.Find(p => p.Name == userSession.CurrentSolution);

                // Check for verification medium(s)
                if (solutionConfiguration != null)
                {
                    // Determine normal communication medium
                    SilverSolutionDomainTwilio domainTwilio = solutionConfiguration.Domains.Twilio.Find(p => p.Main == true);

                    if (domainTwilio != null)
                    {
                        // Both "M" and "O" count as enabled; any other stored value, such as "N",
                        // does not.
                        string twoStepVerificationMethod = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_TWOSTEPVERIFICATIONMETHOD).ValueToString;

                        if(twoStepVerificationMethod == "M" || twoStepVerificationMethod == "O")
                        {
                            enabled = true;
                        }
                    }
                }
            }

            return enabled;
        }

        /// <summary>
        /// Check if the user must activate the two step verification
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public bool NeedActivation(SilverUserSession userSession)
        {
            // Mandatory-only check: a user with an optional method is not asked to activate.
            return NeedActivation(userSession, false);
        }

        /// <summary>
        /// Check if the user must or can activate the two step verification
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="includeOptional"></param>
        /// <returns></returns>
        public bool NeedActivation(SilverUserSession userSession, bool includeOptional)
        {
            // Only if an normal user is logged in
            if (userSession.InitialUser == userSession.CurrentUser && userSession.IsAnonymous == false)
            {
                // Get the solution configuration
                SilverSolutionConfiguration solutionConfiguration = applicationConfiguration.Solutions.Find(p => p.Name == userSession.CurrentSolution);

                // Check for verification medium(s)
                if (solutionConfiguration != null)
                {
                    // Determine normal communication medium
                    SilverSolutionDomainTwilio domainTwilio = solutionConfiguration.Domains.Twilio.Find(p => p.Main == true);

                    if (domainTwilio != null)
                    {
                        string mobile = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_MOBILE).ValueToString;
                        // A stored value of "1" means two-step verification is already switched
                        // on; any other value counts as off.
                        bool useTwoStepVerification = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USETWOSTEPVERIFICATION).ValueToString == "1";
                        string twoStepVerificationMethod = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_TWOSTEPVERIFICATIONMETHOD).ValueToString;

                        if (useTwoStepVerification == false)
                        {
                            // Because && binds tighter than ||, this is true for "M" whatever
                            // includeOptional is, and for "O" only when includeOptional is set, in
                            // both cases only while the feature is still off.
                            if (twoStepVerificationMethod == "O" && includeOptional == true || twoStepVerificationMethod == "M")
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check if the user must be verificated
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public bool NeedVerification(SilverUserSession userSession)
        {
            // Only if an normal user is logged in
            if (userSession.InitialUser == userSession.CurrentUser && userSession.IsAnonymous == false)
            {
                // Get the solution configuration
                SilverSolutionConfiguration solutionConfiguration = applicationConfiguration.Solutions.Find(p => p.Name == userSession.CurrentSolution);

                // Check for verification medium(s)
                if (solutionConfiguration != null)
                {
                    // Determine normal communication medium
                    SilverSolutionDomainTwilio domainTwilio = solutionConfiguration.Domains.Twilio.Find(p => p.Main == true);

                    if (domainTwilio != null)
                    {
                        // Every method other than "N", including "M", "O" or an empty value, goes
                        // on to the mobile number check below.
                        string mobile = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_MOBILE).ValueToString;
                        bool useTwoStepVerification = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_USETWOSTEPVERIFICATION).ValueToString == "1";
                        string twoStepVerificationMethod = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_TWOSTEPVERIFICATIONMETHOD).ValueToString;

                        // No two step verfiation
                        if (twoStepVerificationMethod == "N")
                        {
                            return false;
                        }

                        // Dutch mobile
                        if (mobile.StartsWith("0031-6-") || mobile.StartsWith("+31-6-"))
                        {
                            // Mobile OK
                            return useTwoStepVerification;
                        }
                        else
                        {
                            // When the number is not in 0031-6- or +31-6- form and verification is
                            // on, an error is recorded yet true is returned, so callers get both
                            // the demand and the reason no code can be sent; when it is off, the
                            // result is false.
                            if (useTwoStepVerification == true)
                            {
                                this.Errors.Add(new Error("Can not send verification code: Missing or invalid mobile number."));
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached for anonymous sessions, sessions where InitialUser differs from CurrentUser,
            // unknown solutions and solutions without a Main Twilio domain.
            return false;
        }

        /// <summary>
        /// Check for a verification result
        /// </summary>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public bool AlreadyVerified(SilverUserSession userSession)
        {
            // Scans the factors of every user in the session dictionary, not only the current
            // user, and stops at the first one marked verified; a null dictionary means nothing
            // was verified.
            if (userSession.UserVerificationsDictionary != null)
            {
                foreach (var verification in userSession.UserVerificationsDictionary)
                {
                    foreach(var factor in verification.Value)
                    {
                        if (factor.Verified)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Send a verification code to a Dutch mobile phone
        /// </summary>
        /// <param name="userSession"></param>
        public void StartVerification(SilverUserSession userSession)
        {
            // Clears earlier errors first, because SendVerificationSMS reports success by finding
            // Errors empty.
            this.errors.Clear();

            // Get two step verification method
            string twoStepVerificationMethod = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_TWOSTEPVERIFICATIONMETHOD).ValueToString;

            // Yes, use verification
            if (twoStepVerificationMethod == "M" || twoStepVerificationMethod == "O")
            {
                // Unlike the checks above, this assumes the solution exists; a missing one makes
                // the next line throw.
                SilverSolutionConfiguration solutionConfig = this.applicationConfiguration.Solutions.Find(p => p.Name == userSession.CurrentSolution);
                SilverSolutionDomainTwilio twilio = solutionConfig.Domains.Twilio.Find(p => p.Main == true);

                // Creates the per-session dictionary on first use, keyed by user ID with each
                // user's list of factors.
                if (userSession.UserVerificationsDictionary == null)
                {
                    userSession.UserVerificationsDictionary = new Dictionary<Guid, List<IVerificationFactor>> ();
                }

                // Adds an empty factor list under CurrentUser when none is present; the RemoveAll
                // and Add further down need CurrentUserVerifications to be non-null.
                if (userSession.CurrentUserVerifications == null)
                {
                    userSession.UserVerificationsDictionary.Add(userSession.CurrentUser, new List<IVerificationFactor>());
                }

                // No medium, skip
                if (twilio != null)
                {
                    string mobile = userSession.CurrentUserCredentials.Find(p => p.Mapping.PropertyName == AccessControllerFacadeConstants.COLUMNNAME_USERS_MOBILE).ValueToString;
                    // A fresh code is generated on each call; only its hash is kept in the stored
                    // factor.
                    string sms = VerificationSMS.GenerateCode();

                    // When sending reports failure, no factor is stored and Errors holds the
                    // reason.
                    if(this.SendVerificationSMS(twilio, mobile, sms))
                    {
                        // The factor takes the Twilio domain's Identifier, which Verify later
                        // matches against the submitted data, and its 600-second expiry starts
                        // now.
                        VerificationSMS verify = new VerificationSMS(userSession.CurrentUser, twilio.Identifier, sms);

                        // Removing older SMS factors first keeps at most one per user, so a resent
                        // code replaces the previous one, which then can no longer match.
                        userSession.CurrentUserVerifications.RemoveAll(p => p is VerificationSMS);
                        userSession.CurrentUserVerifications.Add(verify);
                    }
                }
            }
        }

        /// <summary>
        /// Verify a user (activation or for action, like settings)
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="verificationData"></param>
        /// <returns></returns>
        public VerificationResult Verify(SilverUserSession userSession, IVerificationData verificationData)
        {
            // NotFound is returned when the data is not SMS data or no SMS factor carries the
            // submitted identifier.
            VerificationResult verificationResult = VerificationResult.NotFound;

            foreach (var factor in userSession.CurrentUserVerifications)
            {
                if (factor is VerificationSMS && (verificationData is VerificationSMSData) == true)
                {
                    if (factor.Identifier == verificationData.Identifier)
                    {
                        VerificationSMS verify = (VerificationSMS)factor;
                        VerificationSMSData data = (VerificationSMSData)verificationData;

                        // The first matching factor decides; its Verify checks expiry and compares
                        // hashed codes.
                        return verify.Verify(data);
                    }
                }
            }

            return verificationResult;
        }

        /// <summary>
        /// Send a SMS
        /// </summary>
        /// <param name="smsCode"></param>
        private bool SendVerificationSMS(SilverSolutionDomainTwilio solutionDomainTwilio, string mobile, string smsCode)
        {
            // Returns true only when Errors stays empty: a missing Twilio domain or a number not
            // starting with 0031-6- or +31-6- adds an error and gives false.
            if (solutionDomainTwilio != null)
            {
                if (mobile.StartsWith("0031-6-") || mobile.StartsWith("+31-6-"))
                // Must be Dutch mobile
                {
                    string message = "User verificationcode: " + smsCode;

                    try
                    {
                        string accountSid = solutionDomainTwilio.AccountSid;
                        string authToken = solutionDomainTwilio.AuthToken;
                        string fromPhoneNumber = solutionDomainTwilio.PhoneNumber;
                        // Example: 0031-6-12345678 becomes +31-6-12345678.
                        string toNumber = mobile.Replace("0031", "+31");
                    }
                    catch (Exception e)
                    {
                        // Any exception here is recorded with a prefix naming the method, which
                        // makes the return value false.
                        this.Errors.Add(new Error("UserVerification.Send: " + e.Message));
                    }
                }
                else
                {
                    this.Errors.Add(new Error("Invalid mobile number"));
                }
            }
            else
            {
                this.Errors.Add(new Error("Missing verification configuration"));
            }

            return this.Errors.Count == 0;
        }
        #endregion Public methods

        #region Public properties

        /// <summary>
        /// The same live error list that StartVerification clears and that NeedVerification and
        /// SendVerificationSMS append to.
        /// </summary>
        public Errors Errors
        {
            get
            {
                return this.errors;
            }
        }

        #endregion Public properties


        #region Private fields
        private SilverApplicationConfiguration applicationConfiguration = null;
        private Errors errors = new Errors();
        #endregion Private fields
    }

    /// <summary>
    /// Base for a verification step bound to one user and one identifier; the expiry clock starts
    /// at construction.
    /// </summary>
    public class VerificationFactor : IVerificationFactor
    {
        #region Constructors
        public VerificationFactor(Guid userID, string identifier)
        {
            this.userID = userID;
            this.identifier = identifier;
            // Local time at creation; Expired measures from here.
            this.timeStamp = System.DateTime.Now;
        }
        #endregion Constructors

        #region Public properties
        public Guid UserID => userID;
        public string Identifier => identifier;
        public bool Verified => verified;
        /// <summary>
        /// Example: created at 10:00:00 with duration 600, the factor reports expired from just
        /// after 10:10:00; a duration of 0 or less means it never expires.
        /// </summary>
        public bool Expired => duration > 0 && System.DateTime.Now > timeStamp.AddSeconds(duration);
        #endregion Public properties

        #region Protected fields
        protected Guid userID;
        protected string identifier;
        protected System.DateTime timeStamp;
        /// <summary>
        /// Starts false and changes only when a subclass Verify call compares a code.
        /// </summary>
        protected bool verified = false;
        protected int duration = 600; // 10 minutes (600 seconds)
        #endregion Protected fields

    }

    /// <summary>
    /// Holds only a hash of the code sent to the user, so verification hashes the submitted code
    /// and compares the two hashes.
    /// </summary>
    public class VerificationSMS : VerificationFactor
    {
        #region Constructors
        public VerificationSMS(Guid userID, string identifier, string smsCode) : base(userID, identifier)
        {
            this.smsCode = SecurityUtils.HashCode(smsCode);
        }
        #endregion Constructors

        #region Public methods
        public VerificationResult Verify(VerificationSMSData data)
        {
            if (this.identifier != data.Identifier)
            {
                return VerificationResult.NotFound;
            }

            // An expired factor returns Expired without touching verified, so an earlier
            // successful match stays recorded.
            if (this.Expired == true)
            {
                return VerificationResult.Expired;
            }

            // Each attempt overwrites verified, so a wrong code after a right one sets it back to
            // false.
            verified = SecurityUtils.HashCode(data.SMSCode) == smsCode;

            return verified ? VerificationResult.Match : VerificationResult.Mismatch;
        }

        /// <summary>
        /// Compare the sms code
        /// </summary>
        /// <param name="smsCode"></param>
        /// <returns></returns>
        public bool Verify(string smsCode)
        {
            // Unlike the other overload, this skips the identifier check and clears verified when
            // the factor has expired.
            if (Expired == false)
            {
                verified = SecurityUtils.HashCode(smsCode) == this.smsCode;
            }
            else
            {
                verified = false;
            }

            return verified;
        }

        /// <summary>
        /// Static methid to create four digit code
        /// </summary>
        /// <returns></returns>
        public static string GenerateCode()
        {
            // Takes the first four characters of a new GUID's string form, all hexadecimal digits,
            // and upper-cases them, e.g. 3f9a... gives 3F9A.
            return Guid.NewGuid().ToString().Substring(0, 4).ToUpper();
        }

        #endregion Public methods
        #region Private fields
        private string smsCode = "";
        #endregion Private fields
    }

    /// <summary>
    /// Carries what the user submits; Identifier must equal the stored factor's Identifier for
    /// Verify to consider it.
    /// </summary>
    public class VerificationData : IVerificationData
    {
        #region Constructors
        public VerificationData(string identifier)
        {
            this.identifier = identifier;
        }
        #endregion Constructors

        #region Public properties
        public string Identifier { get { return identifier; } }
        #endregion Public properties

        #region Private fields
        private string identifier = "";
        #endregion Private fields
    }

    /// <summary>
    /// Holds the code as the user typed it, in plain form; VerificationSMS hashes it before
    /// comparing.
    /// </summary>
    public class VerificationSMSData : VerificationData
    {
        #region Constructors
        public VerificationSMSData(string identifier, string smsCode) : base(identifier)
        {
            this.smsCode = smsCode;
        }
        #endregion Constructors

        #region Public properties
        public string SMSCode { get { return smsCode; } }
        #endregion Public properties

        #region Private fields
        private string smsCode = "";
        #endregion Private fields
    }
    #endregion Class: UserVerification
}
