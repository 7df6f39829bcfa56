/*
 * Implements ASP.NET's MembershipProvider over the dbo.[User] table: Initialize reads the
 * settings, and the other members look up, create, validate and change users with parameterized
 * SQL. Almost every query is scoped by the configured application name, the provider's Name and
 * IsDeleted = false, and deleting a user only sets IsDeleted. Passwords are stored as
 * CryptoHelper.ComputeHash output and checked with CryptoHelper.VerifyHash. The lookup methods and
 * the paged Search all read rows through Fill, which maps columns by position, so each SELECT
 * lists columns in UserColumn order. Initialize must run first because it sets the connection
 * string name every query uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Data;
using System.Reflection;
using System.Security.Cryptography;
using System.Web.Security;

using log4net;

using Microsoft.Practices.EnterpriseLibrary.Data;

using Sysazo.Core.Helpers;

namespace Sysazo.Core.Repositories.SqlServer
{
    public class SqlMembershipProvider :
        MembershipProvider
    {
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The User table column names.
        /// </summary>
        private const string UserColumns =
            @"[User].ID, [User].Username, [User].Email, [User].Comment, [User].ApplicationName, [User].ProviderName, [User].Created, [User].IsApproved, [User].LastLogin";

        /// <summary>
        /// Zero-based positions of the selected user columns, from ID at 0 to LastLogin at 8,
        /// matching the column order of every SELECT passed to Fill.
        /// </summary>
        private enum UserColumn
        {
            /// <summary>
            /// The ID column index.
            /// </summary>
            ID = 0,

            /// <summary>
            /// The Username column index.
            /// </summary>
            Username,

            /// <summary>
            /// The Email column index.
            /// </summary>
            Email,

            /// <summary>
            /// The Comment column index.
            /// </summary>
            Comment,

            /// <summary>
            /// The ApplicationName column index.
            /// </summary>
            ApplicationName,

            /// <summary>
            /// The ProviderName column index.
            /// </summary>
            ProviderName,

            /// <summary>
            /// The Created column index.
            /// </summary>
            Created,

            /// <summary>
            /// The IsApproved column index.
            /// </summary>
            IsApproved,

            /// <summary>
            /// The LastLogin column index.
            /// </summary>
            LastLogin
        }

        /// <summary>
        /// Set only in Initialize, from "applicationName" or else "Sysazo"; the ApplicationName
        /// setter throws instead of assigning.
        /// </summary>
        private string _applicationName;

        /// <summary>
        /// Taken from "enablePasswordReset" and true when that value is missing or not a boolean;
        /// ResetPassword checks it.
        /// </summary>
        private bool _enablePasswordReset;

        /// <summary>
        /// Taken from "minRequiredPasswordLength" and 4 when missing or not an integer;
        /// ChangePassword and CreateUser enforce it, and ResetPassword uses it as the length of
        /// generated passwords.
        /// </summary>
        private int _minRequiredPasswordLength;

        /// <summary>
        /// Required setting; every database call passes it to DatabaseFactory.CreateDatabase.
        /// </summary>
        private string _connectionStringName;

        /// <summary>
        /// Gets the name of the Application to store and retrieve MembershipUser information for.
        /// Default value is Sysazo.
        /// </summary>
        public override string ApplicationName
        {
            get { return _applicationName; }
            set { throw new NotImplementedException(); }
        }

        public override bool EnablePasswordReset
        {
            get { return _enablePasswordReset; }
        }

        public override bool EnablePasswordRetrieval
        {
            get { return false; }
        }

        public override int MaxInvalidPasswordAttempts
        {
            get { throw new NotImplementedException(); }
        }

        public override int MinRequiredNonAlphanumericCharacters
        {
            get { return 0; }
        }

        public override int MinRequiredPasswordLength
        {
            get { return _minRequiredPasswordLength; }
        }

        public override int PasswordAttemptWindow
        {
            get { throw new NotImplementedException(); }
        }

        public override MembershipPasswordFormat PasswordFormat
        {
            // Matches how passwords are stored: as hashes, never as recoverable text.
            get { return MembershipPasswordFormat.Hashed; }
        }

        public override bool RequiresQuestionAndAnswer
        {
            get { return false; }
        }

        public override bool RequiresUniqueEmail
        {
            get { return true; }
        }

        public override string PasswordStrengthRegularExpression
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Checks the config, fills defaults, hands name and description to the base class, reads
        /// the four known settings and then rejects any leftover key.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            if (String.IsNullOrEmpty(name))
            {
                name = "SysazoSqlMembershipProvider";
            }

            // NameValueCollection.Add appends a value rather than replacing one, so the empty
            // entry is removed first to leave a single description.
            if (String.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Sysazo Membership Provider");
            }

            //  Initialize the abstract base class.
            base.Initialize(name, config);

            _applicationName = String.IsNullOrEmpty(config["applicationName"]) ? "Sysazo" : config["applicationName"];

            // TryParse sets the out field to false on failure, so the default is restored
            // explicitly; for example, "yes" fails to parse and leaves reset enabled.
            if (!Boolean.TryParse(config["enablePasswordReset"], out _enablePasswordReset))
            {
                _enablePasswordReset = true;
            }

            // A value such as "abc" fails to parse and yields the default length of 4.
            if (!Int32.TryParse(config["minRequiredPasswordLength"], out _minRequiredPasswordLength))
            {
                _minRequiredPasswordLength = 4;
            }

            _connectionStringName = config["connectionStringName"];
            if (String.IsNullOrEmpty(_connectionStringName))
            {
                throw new ProviderException("Connection string name not specified.");
            }

            // Remove the defined attributes
            config.Remove("applicationName");
            // Removing every key this method understands leaves only keys it does not know about.
            config.Remove("enablePasswordReset");
            config.Remove("minRequiredPasswordLength");
            config.Remove("connectionStringName");

            // Check for any remaining attributes
            if (config.Count > 0)
            {
                // Only the first leftover key is named in the exception.
                string attribUnrecognized = config.GetKey(0);

                if (!String.IsNullOrEmpty(attribUnrecognized))
                {
                    throw new ProviderException("Unrecognized attribute: " + attribUnrecognized);
                }
            }
        }

        /// <summary>
        /// Validates the new password, loads the stored hash of the non-deleted user, verifies the
        /// old password against it and only then writes the hash of the new one. With the default
        /// minimum of 4, a new password "abc" throws before any database call.
        /// </summary>
        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            if (newPassword == null)
            {
                throw new ArgumentNullException("New password is required");
            }

            if (newPassword.Length < MinRequiredPasswordLength)
            {
                throw new ArgumentException("New password too short");
            }

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);

            const string sql1 =
@"
SELECT Password 
FROM dbo.[User]
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND Username = @Username
AND IsDeleted = @IsDeleted";
            var cmd = db.GetSqlStringCommand(sql1);
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "Username", DbType.String, username);
            db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);

            // ExecuteScalar returns null when no row matches, for example an unknown or deleted
            // user, and the method then returns false.
            var retVal = (string) db.ExecuteScalar(cmd);
            if (retVal != null && CryptoHelper.VerifyHash(oldPassword, retVal))
            {
                const string sql2 =
@"
UPDATE dbo.[User]
SET Password = @Password
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND Username = @Username
AND IsDeleted = @IsDeleted";
                cmd = db.GetSqlStringCommand(sql2);
                db.AddInParameter(cmd, "Password", DbType.String, CryptoHelper.ComputeHash(newPassword));
                db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
                db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
                db.AddInParameter(cmd, "Username", DbType.String, username);
                db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);
                var rowsAffected = db.ExecuteNonQuery(cmd);
                // Convert.ToBoolean is true for any nonzero count and false for 0, such as when
                // the row was deleted between the read and the update.
                return Convert.ToBoolean(rowsAffected);
            }

            return false;
        }

        public override bool ChangePasswordQuestionAndAnswer(string username, string password,
                                                             string newPasswordQuestion, string newPasswordAnswer)
        {
            throw new NotImplementedException();
        }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion,
                                                  string passwordAnswer, bool isApproved, object providerUserKey,
                                                  out MembershipCreateStatus status)
        {
            // With a minimum of 4, password "abc" gives InvalidPassword and null before anything
            // is inserted.
            if (password.Length < this.MinRequiredPasswordLength)
            {
                status = MembershipCreateStatus.InvalidPassword;
                return null;
            }

            const string sql =
@"
INSERT INTO dbo.[User] (Username, Email, ApplicationName, ProviderName, Created, IsApproved, Password)
VALUES (@Username, @Email, @ApplicationName, @ProviderName, @Created, @IsApproved, @Password)";

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Username", DbType.String, username);
            db.AddInParameter(cmd, "Email", DbType.AnsiString, email);
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "Created", DbType.DateTime, DateTime.UtcNow);
            db.AddInParameter(cmd, "IsApproved", DbType.Boolean, isApproved);
            // Only the hash is stored; the plain password is never written.
            db.AddInParameter(cmd, "Password", DbType.AnsiString, CryptoHelper.ComputeHash(password));
            try
            {
                db.ExecuteNonQuery(cmd);
                status = MembershipCreateStatus.Success;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // Any exception from the insert is logged and reported through the status instead
                // of being thrown.
                status = MembershipCreateStatus.ProviderError;
            }

            // The user is read back by name whatever the status, so the result is null when no
            // non-deleted row has that name, and otherwise that row.
            return GetUser(username, false);
        }

        /// <summary>
        /// Soft delete: the row is kept and IsDeleted is set. The WHERE clause does not filter on
        /// IsDeleted, so deleting an already deleted user still matches a row and returns true; an
        /// unknown name returns false.
        /// </summary>
        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            const string sql =
@"
UPDATE dbo.[User]
SET IsDeleted = @IsDeleted
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND Username = @Username";

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, true);
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "Username", DbType.String, username);

            var retVal = db.ExecuteNonQuery(cmd);
            return Convert.ToBoolean(retVal);
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize,
                                                                  out int totalRecords)
        {
            return Search(null, emailToMatch, pageIndex, pageSize, out totalRecords);
        }

        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize,
                                                                 out int totalRecords)
        {
            return Search(usernameToMatch, null, pageIndex, pageSize, out totalRecords);
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            // Null for both criteria means Search applies only the application, provider,
            // not-deleted and ID filters.
            return Search(null, null, pageIndex, pageSize, out totalRecords);
        }

        public override int GetNumberOfUsersOnline()
        {
            throw new NotImplementedException();
        }

        public override string GetPassword(string username, string answer)
        {
            throw new NotImplementedException();
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            var users = new List<MembershipUser>();
            
            const string sql =
@"
SELECT [User].ID, [User].Username, [User].Email, [User].Comment, [User].ApplicationName, [User].ProviderName, [User].Created, [User].IsApproved, [User].LastLogin
FROM dbo.[User]
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND IsDeleted = @IsDeleted
AND ID = @ID";

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);
            // The key is sent as an Int32 parameter, so it must convert to int, as the ID that
            // Fill stores as ProviderUserKey does.
            db.AddInParameter(cmd, "ID", DbType.Int32, providerUserKey);

            using (var dr = db.ExecuteReader(cmd))
            {
                Fill(dr, users);
            }

            if (users.Count == 0)
            {
                return null;
            }

            // Returns the first row read, or null when no non-deleted user has that ID.
            return users[0];
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            var users = new List<MembershipUser>();

            const string sql =
@"
SELECT [User].ID, [User].Username, [User].Email, [User].Comment, [User].ApplicationName, [User].ProviderName, [User].Created, [User].IsApproved, [User].LastLogin
FROM dbo.[User]
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND IsDeleted = @IsDeleted
AND Username = @Username";

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);
            db.AddInParameter(cmd, "Username", DbType.String, username);

            using (var dr = db.ExecuteReader(cmd))
            {
                Fill(dr, users);
            }

            if (users.Count == 0)
            {
                return null;
            }

            // Returns the first non-deleted match by name, or null when there is none.
            return users[0];
        }

        public override string GetUserNameByEmail(string email)
        {
            var users = new List<MembershipUser>();

            const string sql =
@"
SELECT [User].ID, [User].Username, [User].Email, [User].Comment, [User].ApplicationName, [User].ProviderName, [User].Created, [User].IsApproved, [User].LastLogin
FROM dbo.[User]
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND IsDeleted = @IsDeleted
AND Email = @Email";

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);
            db.AddInParameter(cmd, "Email", DbType.String, email);

            using (var dr = db.ExecuteReader(cmd))
            {
                Fill(dr, users);
            }

            if (users.Count == 0)
            {
                return null;
            }

            // The query has no ORDER BY, so when several users share an email, which name is
            // returned depends on the row order the database gives.
            return users[0].UserName;
        }

        /// <summary>
        /// Generates a random password of MinRequiredPasswordLength characters, stores its hash for
        /// the named non-deleted user and returns the plain text to the caller.
        /// </summary>
        public override string ResetPassword(string username, string answer)
        {
            if (!EnablePasswordReset)
            {
                throw new NotSupportedException();
            }

            string newPassword = GeneratePassword(MinRequiredPasswordLength);

            const string sql =
@"
UPDATE dbo.[User] 
SET Password = @Password
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND Username = @Username
AND IsDeleted = @IsDeleted";

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Password", DbType.String, CryptoHelper.ComputeHash(newPassword));
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "Username", DbType.String, username);
            db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);

            // The affected-row count is not checked, so the generated password is returned even
            // when no user matched.
            db.ExecuteNonQuery(cmd);

            return newPassword;
        }

        /// <summary>
        /// Writes back only Email, LastLogin and IsApproved, for the non-deleted row matched by
        /// user name, application and provider.
        /// </summary>
        public override void UpdateUser(MembershipUser user)
        {
            const string sql =
@"
UPDATE dbo.[User] 
SET Email = @Email, LastLogin = @LastLogin, IsApproved = @IsApproved
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND Username = @Username
AND IsDeleted = @IsDeleted";

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);
            var cmd = db.GetSqlStringCommand(sql);
            db.AddInParameter(cmd, "Email", DbType.AnsiString, user.Email);
            // Fill sets LastLoginDate to the current UTC time when the column is NULL, so updating
            // a user read that way stores that time.
            db.AddInParameter(cmd, "LastLogin", DbType.DateTime, user.LastLoginDate);
            db.AddInParameter(cmd, "IsApproved", DbType.Boolean, user.IsApproved);
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "Username", DbType.String, user.UserName);
            db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Succeeds only for an approved, non-deleted user whose stored hash verifies against the
        /// password, and on success stamps LastLogin with the current UTC time.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            if (username == null)
            {
                throw new ArgumentNullException("username");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            var db = DatabaseFactory.CreateDatabase(_connectionStringName);

            const string sql1 =
@"
SELECT Password 
FROM dbo.[User]
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND Username = @Username
AND IsApproved = @IsApproved
AND IsDeleted = @IsDeleted";
            var cmd = db.GetSqlStringCommand(sql1);
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            db.AddInParameter(cmd, "Username", DbType.String, username);
            db.AddInParameter(cmd, "IsApproved", DbType.Boolean, true);
            db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);

            // Null here means no approved, non-deleted user has that name, which returns false
            // just like a wrong password.
            var retVal = (string) db.ExecuteScalar(cmd);
            if (retVal != null && CryptoHelper.VerifyHash(password, retVal))
            {
                const string sql2 =
@"
UPDATE dbo.[User] 
SET LastLogin = @LastLogin 
WHERE ApplicationName = @ApplicationName
AND ProviderName = @ProviderName
AND Username = @Username
AND IsApproved = @IsApproved
AND IsDeleted = @IsDeleted";
                cmd = db.GetSqlStringCommand(sql2);
                db.AddInParameter(cmd, "LastLogin", DbType.DateTime, DateTime.UtcNow);
                db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
                db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
                db.AddInParameter(cmd, "Username", DbType.String, username);
                db.AddInParameter(cmd, "IsApproved", DbType.Boolean, true);
                db.AddInParameter(cmd, "IsDeleted", DbType.Boolean, false);
                db.ExecuteNonQuery(cmd);

                return true;
            }

            return false;
        }

        public override bool UnlockUser(string userName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Pages through matching users with ROW_NUMBER. For pageIndex 2 and pageSize 10, startRow
        /// is 20 and endRow is 30: the CTE keeps the first 30 rows by TOP, and the outer query
        /// returns rows numbered 21 to 30. The same batch counts every match for totalRecords.
        /// </summary>
        private MembershipUserCollection Search(string username, string email, int pageIndex, int pageSize, out int totalRecords)
        {
            var users = new MembershipUserCollection();
            var memberUsers = new List<MembershipUser>();

            int startRow = pageIndex * pageSize;
            int endRow = startRow + pageSize;

            // Ordering defaults to ID; a username switches it to Username, and an email, checked
            // second, overrides either to Email.
            string orderby = "ID";
            var db = DatabaseFactory.CreateDatabase(_connectionStringName);

            // {top}, {orderby} and {where} are filled in by NamedFormat below. The where text is
            // used in both the CTE and the COUNT query, so the total counts all matches rather
            // than just the page.
            const string sql =
@"
WITH Result AS (
SELECT{top} [User].ID, [User].Username, [User].Email, [User].Comment, [User].ApplicationName, [User].ProviderName, [User].Created, [User].IsApproved, [User].LastLogin, ROW_NUMBER() OVER (ORDER BY {orderby}) RowNumber
FROM dbo.[User]{where}
)
SELECT [User].ID, [User].Username, [User].Email, [User].Comment, [User].ApplicationName, [User].ProviderName, [User].Created, [User].IsApproved, [User].LastLogin
FROM Result AS [User]
WHERE RowNumber > @StartRow

SELECT COUNT(*) TotalRowCount
FROM dbo.[User]{where}";
            var cmd = db.GetSqlStringCommand(sql);
            // Parameters are kept apart from the command text, so they can be added before the
            // text is patched.
            db.AddInParameter(cmd, "StartRow", DbType.Int32, startRow);

            IList<string> where = new List<string>();

            //  Applying the criteria to the queries
            if (!String.IsNullOrEmpty(username))
            {
                orderby = "Username";

                // A value containing % is matched with LIKE, so "jo%" matches names that start
                // with "jo"; any other value must match exactly.
                if (username.Contains("%"))
                {
                    where.Add("Username LIKE @Username");
                }
                else
                {
                    where.Add("Username = @Username");
                }

                db.AddInParameter(cmd, "Username", DbType.String, username);
            }
            if (!String.IsNullOrEmpty(email))
            {
                orderby = "Email";

                if (email.Contains("%"))
                {
                    where.Add("Email LIKE @Email");
                }
                else
                {
                    where.Add("Email = @Email");
                }

                db.AddInParameter(cmd, "Email", DbType.String, email);
            }

            where.Add("ApplicationName = @ApplicationName");
            db.AddInParameter(cmd, "ApplicationName", DbType.String, ApplicationName);
            where.Add("ProviderName = @ProviderName");
            db.AddInParameter(cmd, "ProviderName", DbType.String, Name);
            where.Add("IsDeleted = 0");
            where.Add("ID > 0");

            // TOP is left out when endRow is 0. With pageSize 0, startRow is also 0, so every
            // matching row is returned.
            var top = endRow > 0 ? " TOP " + endRow : string.Empty;
            var whereClause = string.Empty;
            // Four conditions are always added above, so the WHERE clause is always produced here.
            if (!CollectionHelper.IsNullOrEmpty(where))
            {
                whereClause = "\r\nWHERE " + CollectionHelper.Join(where, "\r\nAND ", x => x);
            }

            //  Patch the sql to include the criteria
            cmd.CommandText = cmd.CommandText.NamedFormat(new {
                top
                , orderby
                , where = whereClause
            });

            //  Execute the query for filling of the return collection
            using (var dr = db.ExecuteReader(cmd))
            {
                // Fill reads until the first result set runs out, leaving the reader ready to move
                // to the count.
                Fill(dr, memberUsers);

                //  Move to the next result set for the totalRecords calculation
                dr.NextResult();
                dr.Read();
                // The second result set holds the single COUNT(*) row, read from column 0.
                totalRecords = dr.GetInt32(0);
            }

            // Copies the users into the MembershipUserCollection type that the provider API
            // requires.
            memberUsers.ForEach(u => { users.Add(u); });

            return users;
        }

        /// <summary>
        /// Builds each character from one random byte taken modulo the 58 allowed characters. A
        /// byte of 200 gives 200 % 58 = 26, which is 'B'. A length of 0 returns an empty string.
        /// </summary>
        public string GeneratePassword(int passwordLength)
        {
            const string allowedChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ23456789";
            var chars = new char[passwordLength];
            var rd = new RNGCryptoServiceProvider();
            var bytes = new byte[passwordLength];
            rd.GetBytes(bytes);

            int allowedLength = allowedChars.Length;
            for (int i = 0; i < passwordLength; i++)
            {
                chars[i] = allowedChars[bytes[i] % allowedLength];
            }

            return new string(chars);
        }

        /// <summary>
        /// Maps each row to a MembershipUser, using the provider's Name and the integer ID as the
        /// provider user key. Email and Comment become null when NULL; a NULL LastLogin and the
        /// activity, password-change and lockout dates all get the current UTC time, the password
        /// question is null and the user is never locked out.
        /// </summary>
        private void Fill(IDataReader dr, IList<MembershipUser> list)
        {
            MembershipUser protoMembershipUser = null;

            while (dr.Read())
            {
                //  ID, Username, Email, Comment, ApplicationName, ProviderName, Created, IsApproved, LastLogin
                protoMembershipUser = new MembershipUser(
                    Name,
                    dr.GetString((int) UserColumn.Username),
                    dr.GetInt32((int) UserColumn.ID),
                    dr.IsDBNull((int) UserColumn.Email) ? null : dr.GetString((int) UserColumn.Email),
                    null,
                    dr.IsDBNull((int) UserColumn.Comment) ? null : dr.GetString((int) UserColumn.Comment),
                    dr.GetBoolean((int) UserColumn.IsApproved),
                    false,
                    dr.GetDateTime((int) UserColumn.Created),
                    dr.IsDBNull((int) UserColumn.LastLogin) ? DateTime.UtcNow : dr.GetDateTime((int) UserColumn.LastLogin),
                    DateTime.UtcNow,
                    DateTime.UtcNow,
                    DateTime.UtcNow);

                // Rows are appended to the caller's list, so callers pass an empty list and test
                // its count for no match.
                list.Add(protoMembershipUser);
            }
        }
    }
}
