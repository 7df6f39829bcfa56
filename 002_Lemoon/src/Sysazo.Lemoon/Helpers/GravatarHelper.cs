using System.Security.Cryptography;
using System.Text;

namespace Sysazo.Lemoon.Helpers
{
    /// <summary>
    /// Builds Gravatar image tags. The address is the MD5 of the email as given; this code applies
    /// no trimming or lower-casing.
    /// </summary>
    public static class GravatarHelper
    {
        /// <summary>
        /// Returnerar avatarbild från gravatar
        /// </summary>
        /// <param name="email">Ange gravatar email</param>
        public static string Gravatar(string email)
        {
            // Without options the URL has no query string.
            return "<img src=\"" + GetGravatarURL(email, null, null, null) + "\" alt=\"gravatar\" class=\"gravatar\" />";
        }

        /// <summary>
        /// Returnerar avatarbild från gravatar
        /// </summary>
        /// <param name="email">Ange gravatar email</param>
        /// <param name="size">Ange bredd som image tag skall ha, var mellan 1 och 512</param>
        public static string Gravatar(string email, int size)
        {
            return "<img src=\"" + GetGravatarURL(email, size, null, null) + "\" alt=\"gravatar\" class=\"gravatar\" />";
        }

        /// <summary>
        /// Returnerar avatarbild från gravatar
        /// </summary>
        /// <param name="email">Ange gravatar email</param>
        /// <param name="size">Ange bredd som image tag skall ha, var mellan 1 och 512</param>
        /// <param name="rating">Ange rating som image tag skall ha, var G, PG, R eller X</param>
        /// <param name="style">Ange standardbild (d-parametern)</param>
        public static string Gravatar(string email, int size, string rating, string style)
        {
            return "<img src=\"" + GetGravatarURL(email, size, rating, style) + "\" alt=\"gravatar\" class=\"gravatar\" />";
        }

        /// <summary>
        /// Genererar en url till gravatar.
        /// </summary>
        /// <param name="email">Ange gravatar email</param>
        /// <param name="size">Ange bredd som image tag skall ha, var mellan 1 och 512</param>
        /// <param name="rating">Ange rating som image tag skall ha, var G, PG, R eller X</param>
        /// <param name="style">Ange standardbild (d-parametern)</param>
        /// <returns>url to an gravatar</returns>
        private static string GetGravatarURL(string email, int? size, string rating, string style)
        {
            // A null email throws from Encoding.ASCII.GetBytes. Characters outside ASCII become
            // '?' before hashing.
            var strImageCode = "http://www.gravatar.com/avatar/" + EncryptMD5(email) + ".jpg";
            var strOption = string.Empty;

            if (size != null) strOption += "&s=" + size;
            if (!string.IsNullOrEmpty(rating)) strOption += "&r=" + rating;
            if (!string.IsNullOrEmpty(style)) strOption += "&d=" + style;

            if (strOption != "") strImageCode += "?" + strOption.Substring(1);

            // The result is HTML-attribute ready, not a raw URL: "?s=80&r=g" becomes
            // "?s=80&amp;r=g".
            return strImageCode.Replace("&", "&amp;");
        }

        private static string EncryptMD5(string email)
        {
            MD5CryptoServiceProvider objMD5 = new MD5CryptoServiceProvider();

            byte[] bytValue = Encoding.ASCII.GetBytes(email);
            bytValue = objMD5.ComputeHash(bytValue);

            string strReturn = string.Empty;
            // Each of the 16 hash bytes becomes two lowercase hex digits, giving a 32-character
            // name.
            for (int i = 0; i < bytValue.Length; i++)
                strReturn += bytValue[i].ToString("x2").ToLower();

            return strReturn;
        }
    }
}
