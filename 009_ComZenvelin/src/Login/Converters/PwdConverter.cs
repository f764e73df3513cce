using System.Linq;

namespace Com.Zenvelin.Login.Converters
{
    /// <summary>
    /// How strong a password is.
    /// </summary>
    public static class PwdConverter
    {
        /// <summary>
        /// The number of kinds of characters in it (digits, lower case, upper case, others);
        /// 0 for one shorter than 6. Under 2 is weak.
        /// </summary>
        public static int PasswordStrength(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 6)
            {
                return 0;
            }
            int strength = 0;
            if (password.Any(char.IsDigit)) strength++;
            if (password.Any(char.IsLower)) strength++;
            if (password.Any(char.IsUpper)) strength++;
            if (password.Any(c => !char.IsLetterOrDigit(c))) strength++;
            return strength;
        }
    }
}
