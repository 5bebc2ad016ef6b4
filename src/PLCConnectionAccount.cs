/*
 * Holds the username, password and encryption flag for a PLC connection, plus a mobile-access
 * flag.
 */
namespace Communications {
    public class PLCConnectionAccount {
        private bool isMobile = false;

        public string Username { private set; get; }
        public string Password { private set; get; }
        public bool IsEncrypted { set; get; }

        public enum ExecutionType {
            Read,
            Write
        }

        public PLCConnectionAccount(string aUsername, string aPssword, bool aIsEncrypted) {
            Username = aUsername;
            Password = aPssword;
            // Every account built through this constructor is marked mobile, and the private
            // setter keeps it that way afterwards.
            IsMobileAccess = true;
            IsEncrypted = aIsEncrypted;
        }

        public bool IsMobileAccess {
            get { return isMobile; }
            private set { isMobile = value; }
        }
    }
}
