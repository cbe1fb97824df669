/*
 * Holds the contact fields of one address-book entry and serializes them as vCard 2.1 text. Every
 * property line is written even when its value is empty, since null strings concatenate as empty
 * text.
 */
using System;
using System.Text;
using System.Web;

namespace talnerex.Portal.UI.Utility
{
    public class vCard
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Organization { get; set; }
        public string JobTitle { get; set; }
        public string StreetAddress { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string CountryName { get; set; }
        public string BusinessPhone { get; set; }
        public string MobilePhone { get; set; }
        public string HomePhone { get; set; }
        public string Email { get; set; }
        public string HomePage { get; set; }
        public byte[] Image { get; set; }

        /// <summary>
        /// Line breaks come from AppendLine, that is, Environment.NewLine.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("BEGIN:VCARD");
            builder.AppendLine("VERSION:2.1");

            builder.AppendLine("N:" + LastName + ";" + FirstName);
            // Without FullName the formatted name is "First Last"; with both names empty it is a
            // single space.
            if (String.IsNullOrEmpty(FullName))
                builder.AppendLine("FN:" + FirstName + " " + LastName);
            else
                builder.AppendLine("FN:" + FullName);

            // The ADR components in order are an empty post office box, an empty extended address,
            // street, city, an empty region, zip and country.
            builder.Append("ADR;WORK;PREF:;;");
            builder.Append(StreetAddress + ";");
            builder.Append(City + ";;");
            builder.Append(Zip + ";");
            builder.AppendLine(CountryName);

            builder.AppendLine("ORG:" + Organization);
            builder.AppendLine("TITLE:" + JobTitle);

            builder.AppendLine("TEL;WORK;VOICE:" + BusinessPhone);
            builder.AppendLine("TEL;HOME;VOICE:" + HomePhone);
            builder.AppendLine("TEL;CELL;VOICE:" + MobilePhone);

            builder.AppendLine("URL:" + HomePage);

            builder.AppendLine("EMAIL;PREF;INTERNET:" + Email);

            // The PHOTO line is always written with a JPEG type; the base64 data follows on one
            // unfolded line only when Image is set.
            builder.AppendLine("PHOTO;ENCODING=BASE64;TYPE=JPEG:");
            if (Image != null)
                builder.AppendLine(Convert.ToBase64String(Image));
            builder.AppendLine(string.Empty);

            builder.AppendLine(string.Empty);
            builder.AppendLine("END:VCARD");

            return builder.ToString();
        }
    }
}
