/*
 * A Content-Disposition header field holding a list of parameter fields, with FileName stored as
 * one of them.
 */
using System.Collections.Generic;

using MiroLix.Net.Mail;

namespace MiroLix.Net
{
    /// <summary>
    /// メール本文の内容情報
    /// </summary>
    public class ContentDisposition : InternetTextMessage.Field
    {
        /// <summary>
        /// 追加情報
        /// </summary>
        public List<InternetTextMessage.Field> Fields
        {
            get { return _Fields; }
        }
        private List<InternetTextMessage.Field> _Fields = new List<InternetTextMessage.Field>();

        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName
        {
            get
            {
                // Without a FileName parameter the getter returns an empty string; otherwise the
                // stored text is decoded as a mail header line.
                InternetTextMessage.Field field = InternetTextMessage.Field.FindField(_Fields, "FileName");
                if (field == null)
                    return "";

                return MailParser.DecodeFromMailHeaderLine(field.Value);
            }
            set
            {
                // Adds the parameter on the first set and updates it afterwards, storing the value
                // as given, without encoding.
                InternetTextMessage.Field field = InternetTextMessage.Field.FindField(_Fields, "FileName");
                if (field == null)
                {
                    field = new InternetTextMessage.Field("FileName", value);
                    _Fields.Add(field);
                }
                else
                    field.Value = value;

                // Setting a file name also replaces the field's Value with attachment, whatever
                // the constructor set.
                Value = "attachment";
            }
        }

        public ContentDisposition(string value)
            : base("Content-Disposition", value)
        {
            Value = value;
        }

        public ContentDisposition(string value, InternetTextMessage.Field[] fields)
            : base("Content-Disposition", value)
        {
            Value = value;
            // Copies the array's references into the list; a null array throws at Length.
            for (int i = 0; i < fields.Length; i++)
            {
                _Fields.Add(fields[i]);
            }
        }
    }
}
