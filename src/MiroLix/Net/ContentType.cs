/*
 * A Content-Type header field with a list of parameter fields, exposing Name and Boundary as
 * entries in that list. Each property finds its entry by name through
 * InternetTextMessage.Field.FindField, and a setter creates the entry if FindField finds none.
 */
using System;
using System.Collections.Generic;

using MiroLix.Net.Mail;

namespace MiroLix.Net
{
    public class ContentType : InternetTextMessage.Field
    {
        /// <summary>
        /// 追加情報
        /// </summary>
        public List<InternetTextMessage.Field> Fields
        {
            get
            {
                return _Fields;
            }
        }
        private List<InternetTextMessage.Field> _Fields = new List<InternetTextMessage.Field>();

        /// <summary>
        /// 名前
        /// </summary>
        public string Name
        {
            get
            {
                // Name is decoded as a mail header line when read, and an absent entry reads as an
                // empty string.
                InternetTextMessage.Field field = InternetTextMessage.Field.FindField(_Fields, "Name");
                if (field == null)
                    return "";

                return MailParser.DecodeFromMailHeaderLine(field.Value);
            }
            set
            {
                InternetTextMessage.Field field = InternetTextMessage.Field.FindField(_Fields, "Name");
                if (field == null)
                {
                    field = new InternetTextMessage.Field("Name", value);
                    _Fields.Add(field);
                }
                else
                    field.Value = value;
            }
        }

        /// <summary>
        /// 境界
        /// </summary>
        public string Boundary
        {
            get
            {
                // Boundary is returned as stored, with no decoding, and an absent entry reads as
                // empty.
                InternetTextMessage.Field field = InternetTextMessage.Field.FindField(_Fields, "Boundary");
                if (field == null)
                    return "";

                return field.Value;
            }
            set
            {
                // A repeated set updates the entry FindField finds instead of adding another.
                // Unlike ContentDisposition.FileName, these setters leave Value unchanged.
                InternetTextMessage.Field field = InternetTextMessage.Field.FindField(_Fields, "Boundary");
                if (field == null)
                {
                    field = new InternetTextMessage.Field("Boundary", value);
                    _Fields.Add(field);
                }
                else
                    field.Value = value;
            }
        }

        public ContentType(string value)
            : base("Content-Type", value)
        {
            Value = value;
        }

        public ContentType(string value, InternetTextMessage.Field[] fields)
            : base("Content-Type", value)
        {
            Value = value;
            // The fields array is copied by reference into the list; a null array throws at
            // Length.
            for (int i = 0; i < fields.Length; i++)
            {
                _Fields.Add(fields[i]);
            }
        }
    }
}
