/*
 * Checks an IOC XML file from the command line against one of two XSD schemas that sit next to the
 * executable. Main checks the argument and the file, then tries each schema in turn and stops at
 * the first one the file passes. Missing schemas and failed checks are written to standard error.
 * Validator loads the file through a schema-validating reader. It keeps the first validation event
 * in static fields that it shares with its handler, so two checks must never run at the same time.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace IOCTool
{
    class Program
    {
        static string _parameter_wrong_message = "Please input: IOCTool.exe IOC_FILE";
        static string _file_not_exists_message = "File Not Found {0}";

        /// <summary>
        /// Each row pairs a target namespace (column 0) with a schema file name (column 1). Main
        /// tries the rows in order.
        /// </summary>
        static string[,] iocValidater = {
			{ "http://openioc.org/schemas/OpenIOC_1.1", "openioc.xsd" },
			{ "http://schemas.mandiant.com/2010/ioc", "mandiantioc.xsd" }
		};

        static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine(_parameter_wrong_message);

                return;
            }


            string iocxmlpath = args[0];
            if (!File.Exists(iocxmlpath))
            {
                Console.Error.WriteLine(string.Format(_file_not_exists_message, iocxmlpath));

                return;
            }

            try
            {
                Validator validator = new Validator();

                
                //验证xml
                
                string retmsg="";
                // The bound of 2 matches the number of rows. Because retmsg is cleared on each
                // pass, after the loop it holds only the result of the last schema tried.
                for (int i=0;i < 2; i++)
                {
                    retmsg = "";
                    // A missing schema file is reported and skipped, but retmsg keeps that
                    // message.
                    if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iocValidater[i, 1])))
                    {
                        retmsg = string.Format(_file_not_exists_message, iocValidater[i, 1]);
                        Console.Error.WriteLine(retmsg);
                        continue;
                    }
                    Console.WriteLine(string.Format("Use schema: {0}, ns:{1}", iocValidater[i, 1], iocValidater[i, 0]));
                    // A pass leaves retmsg empty and ends the loop.
                    if (validator.IsIOCXMLValid(iocValidater[i, 0], iocValidater[i, 1], iocxmlpath, out retmsg))
                    {
                        break;
                    }
                    else
                    {
                        Console.Error.WriteLine(retmsg);
                    }

                }
                // If the first schema fails and the second passes, retmsg is empty here and the
                // file is reported OK. If the last schema tried is missing or fails, nothing is
                // printed here.
                if (retmsg == "")
                {
                    Console.WriteLine("Parsing OK");
                }

            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
        }
    }
    class Validator
    {
        /// <summary>
        /// This flag and the message below are shared with the static handler. IsIOCXMLValid resets
        /// both on each call.
        /// </summary>
        private static bool _bIOCValid = true;//定义一个true的bool变量
        private static string evenHandlerMessage = "";

        public bool IsIOCXMLValid(string xmlnamespace, string iocfilename, string filename, out string errMsg)
        {
            try
            {
                errMsg = "";
                evenHandlerMessage = "";
                _bIOCValid = true;

                // 创建XmlReaderSettings类的对象,用以对XML文件进行验证
                XmlReaderSettings xmlSetting = new XmlReaderSettings();
                //增加NameSpace与RelativePath的映射
                string curpath = AppDomain.CurrentDomain.BaseDirectory;
                // The schema is loaded from the base directory. If it cannot be read or compiled,
                // the exception is caught by the catch blocks below.
                xmlSetting.Schemas.Add(xmlnamespace, curpath + "\\" + iocfilename);
                //将错误事件 映射 至已定义的 xmlSetting_Validator XML文件验证方法
                xmlSetting.ValidationEventHandler += ValidationEventHandler;
                 
                //启用验证
                xmlSetting.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                xmlSetting.ValidationType = ValidationType.Schema;
                //读取并返回当指定文件名编译的XML子树
                XmlReader reader = XmlReader.Create(filename, xmlSetting);
                //将读取器中的XML数据 加载 至XmlDocument(完整的XML文档)
                XmlDocument xmlDoc = new XmlDocument();
                // Validation events already fire while the document loads through the validating
                // reader. Validate then checks the loaded document again with the same handler.
                xmlDoc.Load(reader);
                //将 处理验证事件 添加到 XmlDocument 并总体上 验证XML
                xmlDoc.Validate(ValidationEventHandler);


            }
            catch (XmlException e)
            {
                //处理XML异常         
                errMsg = string.Format("XmlException: {0}", e.Message);
                _bIOCValid = false;
            }
            catch (XmlSchemaValidationException e)
            {
                //处理XML验证异常     
                errMsg = string.Format("XmlSchemaValidationException: {0}", e.Message);
                _bIOCValid = false;
            }
            catch (Exception e)
            {
                //处理异常
                errMsg = string.Format("Exception: {0}", e.Message);
                _bIOCValid = false;
            }
            // An exception message takes precedence. When only the handler reported a problem, its
            // text becomes the error.
            if (errMsg == "" && !_bIOCValid)
            {
                errMsg = evenHandlerMessage;
            }
            
            return _bIOCValid;
        }

        //错误校验实例
        private static void ValidationEventHandler(object sender, ValidationEventArgs args)
        {
            // Only the first event of a run is kept, so later events never overwrite it.
            if(!_bIOCValid) return;

            //错误验证事件定义
            //错误级别   Warning:一般警告，如下但不属于错误
            if (args.Severity == XmlSeverityType.Warning)
            {
                evenHandlerMessage = "WARNING: " + args.Message;
            }
            //错误级别   Error:错误-----错误类通常被称为 异常
            else if (args.Severity == XmlSeverityType.Error)
            {
                evenHandlerMessage = "ERROR: " + args.Message;
            }
            else
            {
                
                evenHandlerMessage = args.Message;
            }
            // Any event, including a warning, marks the file invalid, because warnings are
            // reported by the settings above.
            _bIOCValid = false;

            
            
        }
    }

   
}
