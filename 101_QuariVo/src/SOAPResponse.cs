/*
 * Shapes a response whose DocumentElement holds an integer Result, a Message and an untyped Data
 * payload.
 */
namespace QuariVo
{
    public class SOAPResponse
    {
        public SOAPData DocumentElement
        {
            get;
            set;
        }
    }

    public class SOAPData
    {
        public int Result
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public object Data;
    }
}
