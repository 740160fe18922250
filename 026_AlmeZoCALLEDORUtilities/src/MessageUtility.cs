/*
 * Builds and sends one plain e-mail through System.Net.Mail, using addresses, subject, body and
 * attachment paths that the caller puts on an SmtpSender instance. The caller fills the properties
 * and lists first, then calls Send, then reads Status. PostAddress carries each name and address
 * pair, for the sender and for every recipient. Send copies this state into a MailMessage, picks a
 * MIME type for each attachment from its file extension, and hands the message to SmtpClient. It
 * records either "DONE" or the SMTP error text in Status, which Send alone sets.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.Utilities
{
    /// <summary>
    /// MessageUtilityException
    /// </summary>
    public class MessageUtilityException : UtilityException
    {
        /// <summary>
        /// Passes the message unchanged to UtilityException.
        /// </summary>
        public MessageUtilityException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// PostAddress
    /// </summary>
    public class PostAddress
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// Mail Address
        /// </summary>
        public string Address = string.Empty;

        public PostAddress() {}

        /// <summary>
        /// Stores both values as given, with no check, so an empty or malformed address only shows
        /// up when Send builds a MailAddress from it.
        /// </summary>
        public PostAddress(string name, string addr)
        {
            Name = name;
            Address = addr;
        }
    }

    /// <summary>
    /// SmtpSender Class
    /// </summary>
    public class SmtpSender
    {
        #region Private Variables
        private List<PostAddress> m_mailList;       //destination address list
        private Encoding m_encoding;                //code type
        private PostAddress m_sender;               //sender address
        private List<string> m_attachfiles;         //mail attachments
        private string m_status;                    //mail status
        private string m_body;                      //mail body
        private string m_subject;                   //mail subject
        private string m_IP;                        //SMTP server IP
        private int m_Port;                         //SMTP Port
        /// <summary>
        /// In milliseconds, as SmtpClient.Timeout expects: 180000 ms is 3 minutes.
        /// </summary>
        private int m_timeout = 180000;            //timeout
        /// <summary>
        /// When true, Send attaches UserName and Password as network credentials. When false, both
        /// are ignored.
        /// </summary>
        private bool m_isESMTPMode;                 //whether ESMTP mode
        private string m_userName = string.Empty;   //userName
        private string m_password = string.Empty;   //password
        #endregion

        #region Constructors

        public bool IsESMTPMode
        {
            get
            {
                return m_isESMTPMode;
            }
            set
            {
                m_isESMTPMode = value;
            }
        }

        public string UserName
        {
            get
            {
                return m_userName;
            }
            set
            {
                m_userName = value;
            }
        }

        public string Password
        {
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
            }
        }

        /// <summary>
        /// SMTP Sender constructor
        /// </summary>
        /// <param name="hostIP">hostIP</param>
        /// <param name="smtpPort">smtpPort</param>
        public SmtpSender(string hostIP, int smtpPort)
        {
            // Port and host are fixed here. Send reads them again on each call and builds a new
            // SmtpClient every time.
            m_IP = hostIP;
            m_Port = smtpPort;
            m_mailList = new List<PostAddress>();
            m_attachfiles = new List<string>();
            // UTF-8 is the default for the sender and recipient display names, the body and the
            // subject. EnCode can replace it before Send.
            m_encoding = Encoding.UTF8;
            m_sender = new PostAddress("CALLEDOR Administrator", "Administrator@sender.example");
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// Destination address list
        /// </summary>
        public List<PostAddress> MailList
        {
            get
            {
                // The list is returned live, so callers can add recipients to it directly.
                return m_mailList;
            }

            set
            {
                // A null list makes Send fail when it reads Count, so assign an empty list rather
                // than null.
                m_mailList = value;
            }
        }

        /// <summary>
        /// Sender address
        /// </summary>
        public PostAddress Sender
        {
            get
            {
                return m_sender;
            }

            set
            {
                m_sender = value;
            }
        }

        /// <summary>
        /// Mail body
        /// </summary>
        public string Body
        {
            get
            {
                return m_body;
            }

            set
            {
                m_body = value;
            }
        }

        /// <summary>
        /// Mail subject
        /// </summary>
        public string Subject
        {
            get
            {
                return m_subject;
            }

            set
            {
                m_subject = value;
            }
        }

        /// <summary>
        /// Mail attachments
        /// </summary>
        public List<string> Attachments
        {
            get
            {
                return m_attachfiles;
            }

            set
            {
                // Entries are file paths. Only paths whose extension matches a case in Send get
                // attached, and the rest are skipped without notice.
                m_attachfiles = value;
            } 
        }

        /// <summary>
        /// Whether mail sent successfully
        /// </summary>
        public string Status
        {
            get
            {
                // Null until Send first finishes. After that it holds "DONE" or the message of the
                // SmtpException that was caught.
                return m_status;
            }
        }

        /// <summary>
        /// Encode
        /// </summary>
        public Encoding EnCode
        {
            get
            {
                return m_encoding;
            }

            set
            {
                m_encoding = value;
            }
        }

        /// <summary>
        /// Timeout
        /// </summary>
        public int Timeout
        {
            get
            {
                return m_timeout;
            }

            set
            {
                // Applied to the client just before sending, so a change takes effect on the next
                // Send.
                m_timeout = value;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Send
        /// </summary>
        public void Send()
        {
            // The using blocks dispose the client and the message, with its attachments, after
            // each call, so Send can be called again with fresh state.
            using (SmtpClient smtp = new SmtpClient(m_IP))
            {
                smtp.Port = m_Port;
                if (IsESMTPMode)
                {
                    // Credentials are attached only in ESMTP mode; otherwise the client connects
                    // without signing in. As in SMTPUitlity, TLS is used on the ports 587 and 465.
                    smtp.EnableSsl = m_Port == 587 || m_Port == 465;
                    smtp.Credentials = new NetworkCredential(UserName, Password);
                }
                using (MailMessage mail = new MailMessage())
                {
                    //Add sender, must have
                    if (m_sender.Address != string.Empty)
                    {
                        // The encoding applies to the display name. The message is built with no
                        // From when the sender address is empty.
                        MailAddress add = new MailAddress(m_sender.Address, m_sender.Name, m_encoding);
                        mail.From = add;
                    }

                    //Add destination address
                    for (int i = 0; i < m_mailList.Count; i++)
                    {
                        PostAddress postAddress = m_mailList[i];
                        // Each entry becomes a To recipient, in list order. A malformed address
                        // throws FormatException here, outside the try, so it reaches the caller
                        // and Status is left unchanged.
                        mail.To.Add(new MailAddress(postAddress.Address, postAddress.Name, m_encoding));
                    }

                    //Add mail body
                    mail.Body = m_body;
                    // The line break is always appended, so an unset body is sent as a single line
                    // break.
                    mail.Body += Environment.NewLine;
                    mail.BodyEncoding = m_encoding;

                    //Add mail subject
                    mail.Subject = m_subject;
                    mail.SubjectEncoding = m_encoding;

                    //Add attachments
                    for (int i = 0; i < m_attachfiles.Count; i++)
                    {
                        string filepath = m_attachfiles[i];
                        // Takes the text after the last dot and upper-cases it. For example,
                        // "report.v2.pdf" gives "PDF". A path with no dot gives LastIndexOf -1, so
                        // the whole path is upper-cased and matches no case.
                        switch (m_attachfiles[i].Substring(m_attachfiles[i].LastIndexOf('.') + 1).ToUpper())
                        {
                            case "PDF":
                                mail.Attachments.Add(new Attachment(filepath, System.Net.Mime.MediaTypeNames.Application.Pdf));
                                break;
                            case "HTML":
                            case "HTM":
                                mail.Attachments.Add(new Attachment(filepath, System.Net.Mime.MediaTypeNames.Text.Html));
                                break;
                            case "JPG":
                                mail.Attachments.Add(new Attachment(filepath, System.Net.Mime.MediaTypeNames.Image.Jpeg));
                                break;
                            case "ZIP":
                                mail.Attachments.Add(new Attachment(filepath, System.Net.Mime.MediaTypeNames.Application.Zip));
                                break;
                            case "XML":
                                mail.Attachments.Add(new Attachment(filepath, System.Net.Mime.MediaTypeNames.Text.RichText));
                                break;
                            case "CSV":
                                mail.Attachments.Add(new Attachment(filepath, System.Net.Mime.MediaTypeNames.Text.Plain));
                                break;
                            case "DOC":
                                // This extension and the next use literal MIME strings.
                                mail.Attachments.Add(new Attachment(filepath, "application/msword"));
                                break;
                            case "XLS":
                                mail.Attachments.Add(new Attachment(filepath, "application/excel"));
                                break;
                        }
                    }

                    try
                    {
                        smtp.Timeout = m_timeout;
                        // With an empty host or no recipients nothing is sent, yet Status still
                        // becomes "DONE" on the next line.
                        if (m_IP != string.Empty && mail.To.Count > 0)
                        {
                            smtp.Send(mail);
                        }

                        m_status = "DONE";
                    }
                    catch (SmtpException ex)
                    {
                        // Only SmtpException is caught and turned into Status text. Any other
                        // exception thrown while sending reaches the caller.
                        m_status = ex.Message;
                    }
                }
            }
        }

        #endregion
    }
}
