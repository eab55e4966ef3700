using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Silver.Security
{
    public static class SecurityUtils
    {
        /// <summary>
        /// The SHA-256 hash of a text, in hexadecimal
        /// </summary>
        public static string HashCode(string value)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// The hash of a document's XML
        /// </summary>
        public static string HashCode(XmlDocument document)
        {
            return HashCode(document.OuterXml);
        }
    }
}
