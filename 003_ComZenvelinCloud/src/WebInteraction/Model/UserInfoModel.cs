/*
 * Holds a signed-in user's profile, in which the displayed names fall back in a chain: Name, then
 * UserName, then Phone.
 */
namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
     public class UserInfoModel
    {
        public long Id { get; set; }

        private string userName;
        public string UserName
        {
            get {
                // A null or empty value counts as missing, and Phone is returned as it is, even if
                // it is null too.
                if(string.IsNullOrEmpty(userName))
                {
                    return Phone;
                }
                return userName;
            }
            set {
                this.userName = value;
            }
        }

        public string State { get; set; }

        public string CreateTime { get; set; }
        private string name;
        public string Name
        {
            get
            {
                // Falls back through UserName, so when both name fields are empty, Name returns
                // Phone.
                if (string.IsNullOrEmpty(name))
                {
                    return UserName;
                }
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string LoginTime { get; set; }

        private string _headUrl;

        public string HeadUrl
        {
            get { return _headUrl; }
            set { _headUrl = value; }
        }
    }
}
