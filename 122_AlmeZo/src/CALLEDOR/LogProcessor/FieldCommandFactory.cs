using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Data;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    /// <summary>
    /// XML Factory for Field Commanders. 
    /// </summary>
    public class FieldCommandFactory
    {
        #region Command Factory

        /// <summary>
        /// Create command factory from an xml node iterator. The node
        /// interator should points to the direct descenddants where
        /// field command resides.
        /// </summary>
        public static List<IFieldCommander> GetFieldCommand( XPathNodeIterator xpni )
        {
            if( xpni == null )
            {
                throw new ArgumentNullException();
            }

            List<IFieldCommander> list = new List<IFieldCommander>();
            while( xpni.MoveNext() )
            {
                XPathNavigator node = xpni.Current;
                // GetAttribute returns "" when the attribute is missing. Enum.Parse ignores case,
                // so "int32" matches, but "" or an unknown type throws and aborts the whole list.
                string name = node.GetAttribute( "name", "" );
                string dataType = node.GetAttribute( "dataType", "" );
                FieldCommandCategory category = (FieldCommandCategory)
                    Enum.Parse( typeof(FieldCommandCategory), dataType, true );

                // String type shall be treated for anisotroy for int types
                XPathNodeIterator valueIterator
                    = node.SelectChildren( XPathNodeType.Element );
                // Only the first child element is used. A field with no child element, or with an
                // unrecognised one, adds no command and raises no error.
                if( valueIterator.MoveNext() )
                {
                    XPathNavigator valueNode = valueIterator.Current;

                    // SLFID, USN FID Command
                    if( valueNode.LocalName.EndsWith("valueSLFID") )
                    {
                        // The element text must be a decimal Int32, or a FormatException ends the
                        // whole parse.
                        int slfid         = Int32.Parse( valueNode.Value );
                        string path       = valueNode.GetAttribute( "path", "" );
                        list.Add( GetFieldCommand( category, slfid, name, path ) );
                    }
                    // Constant Field Command
                    else if( valueNode.LocalName.EndsWith( "staticValue" ) )
                    {
                        list.Add( new StaticValueFieldCommand( category,
                                                                name, valueNode.Value ) );
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Create a field command in terms of the input parameter
        /// </summary>
        public static IFieldCommander GetFieldCommand( FieldCommandCategory category,
                                                     int slfid, string name,
                                                     string path )
        {
            // A zero SLFID and a null name are both rejected.
            if( slfid == 0 || name == null )
            {
                throw new ArgumentNullException();
            }

            // Only "" and "/" are accepted. A null path throws NullReferenceException here.
            if( path.Equals( "" ) == false && path.Equals( "/" ) == false )
            {
                // not supported yet.
                throw new ArgumentOutOfRangeException("only root[/] is supported");
            }

            CreateFieldCommand handler = null;
            // A category with no entry in m_fieldCollection is rejected.
            if( m_fieldCollection.TryGetValue( category, out handler ) == false )
            {
                throw new ArgumentException( "Invalid Field command category", "category" );
            }
            return handler( slfid, name, path );
        }

        /// <summary>
        /// Create field command, for MCP string type.
        /// </summary>
        private static IFieldCommander createStringCommand( int slfid, string name, string path )
        {
            return new StringFieldCommand( slfid, name, path );
        }

        /// <summary>
        /// Create field command, for MCP 16 bits singed type.
        /// </summary>
        private static IFieldCommander createInt16Command( int slfid, string name, string path )
        {
            return new Int16FieldCommand( slfid, name, path );
        }

        /// <summary>
        /// Create field command, for MCP 32 bits signed type.
        /// </summary>
        private static IFieldCommander createInt32Command( int slfid, string name, string path )
        {
            return new Int32FieldCommand( slfid, name, path );
        }

        /// <summary>
        /// Create field command, for MCP 64 bits signed type.
        /// </summary>
        private static IFieldCommander createInt64Command( int slfid, string name, string path )
        {
            return new Int64FieldCommand( slfid, name, path );
        }

        /// <summary>
        /// Create field command, for MCP 16 bits unsigned type.
        /// </summary>
        private static IFieldCommander createUInt16Command( int slfid, string name, string path )
        {
            return new UInt16FieldCommand( slfid, name, path );
        }

        /// <summary>
        /// Create field command, for MCP 32 bits unsigned type.
        /// </summary>
        private static IFieldCommander createUInt32Command( int slfid, string name, string path )
        {
            return new UInt32FieldCommand( slfid, name, path );
        }
        #endregion
        
        /// <summary>
        /// available factory methods.
        /// </summary>
        private static FieldCommandMap m_fieldCollection = new FieldCommandMap ( new FieldPair[] {
            new FieldPair( FieldCommandCategory.String, new CreateFieldCommand( createStringCommand ) ),
            new FieldPair( FieldCommandCategory.Int16, new CreateFieldCommand( createInt16Command ) ),
            new FieldPair( FieldCommandCategory.Int32, new CreateFieldCommand( createInt32Command ) ),
            new FieldPair( FieldCommandCategory.Int64, new CreateFieldCommand( createInt64Command ) ),
            new FieldPair( FieldCommandCategory.UInt16, new CreateFieldCommand( createUInt16Command ) ),
            new FieldPair( FieldCommandCategory.UInt32, new CreateFieldCommand( createUInt32Command ) )
        } );

    }// end class

    /// <summary>
    /// A pair of field command collections.
    /// </summary>
    internal class FieldPair:Pair<FieldCommandCategory,CreateFieldCommand>
    {
        /// <summary>
        /// accessor for field
        /// </summary>
        public FieldPair( FieldCommandCategory f, CreateFieldCommand c )
            : base( f, c )
        {}
    }

    /// <summary>
    /// Field command collections.
    /// </summary>
    internal class FieldCommandMap: Dictionary<FieldCommandCategory,CreateFieldCommand>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FieldCommandMap( FieldPair[] fieldarray )
        {
            // Dictionary.Add throws on a duplicate category.
            foreach( FieldPair pair in fieldarray )
            {
                this.Add( pair.First, pair.Second );
            } 
        }// end constructor
    }

    /// <summary>
    /// Base class for field command 
    /// </summary>
    public abstract class FieldCommand: IFieldCommander
    {
        /// <summary>
        /// slfid for value
        /// </summary>
        private int m_SLFID;

        /// <summary>
        /// the name of field
        /// </summary>
        private string m_name;


        /// <summary>
        /// the message path. "/" represents root.
        /// </summary>
         private string m_path;
         
         /// <summary>
         /// internal delegate for retriving element from message.
         /// </summary>
         private GetElement m_getElement;


        public int SLFID
        {
            get { return m_SLFID; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Path
        {
            get { return m_path; }
        }

        /// <summary>
        /// return the element of the message for this field.
        /// </summary>
        public MCP.MsgElement GetMsgElement( MCP.Message msg, DataRow row )
        {
            return m_getElement( msg, row );
        }

        /// <summary>
        /// abstract method for command execution.
        /// </summary>
        /// <param name="mcpMessage"></param>
        /// <param name="dataRow"></param>
        abstract public void Execute( MCP.Message mcpMessage, DataRow dataRow );

        /// <summary>
        /// Construct with the node to extract field command
        /// </summary>
        public FieldCommand( int slfid, string name, string path )
        {
            this.m_SLFID   = slfid;
            this.m_name    = name;
            this.m_path    = path;

            // The comparison is ordinal. "/" searches msg.Root.Elements, and any other path, in
            // practice "", searches msg.Elements.
            if (path.Equals("/"))
            {
                this.m_getElement = new GetElement(this.getElementByPath);
            }
            else
            {
                this.m_getElement = new GetElement(this.getElement);
            }
        }// end constructor

        /// <summary>
        /// return corresponding element tree root. 
        /// </summary>
        protected MCP.MsgElement getElementByPath( MCP.Message msg, DataRow row )
        {
            MCP.MessageElementCollection msgCollection = msg.Root.Elements;
            return this.getElementInCollection(msgCollection, row);
        }

        /// <summary>
        /// return corresponding element itself. 
        /// </summary>
        protected MCP.MsgElement getElement( MCP.Message msg, DataRow row )
        {
            MCP.MessageElementCollection msgCollection = msg.Elements;
            return this.getElementInCollection(msgCollection, row);
        }

        private MCP.MsgElement getElementInCollection( MCP.MessageElementCollection msgCollection,
                                                     DataRow row )
        {
            MCP.MsgElement element = null;
            // A missing element yields null only when the column allows DBNull, and throws
            // otherwise. A column name not in the table fails with NullReferenceException instead.
            if ( msgCollection.Contains( m_SLFID ) )
            {
                element = msgCollection.GetById( m_SLFID );
            }
            // IsNull: it's OK, but for non-null column, have to throw an exception.
            else if( row.Table.Columns[m_name].AllowDBNull == false )
            {
                throw new ArgumentException( String.Format(
                    "MCP Message does not contains element with ID=[{0}]",
                                m_SLFID ) );
            }

            return element;
        }
    }// end class....

    /// <summary>
    /// A field command for converting MCP string type to SQL String type.
    /// </summary>
    internal class StringFieldCommand: FieldCommand
    {
        /// <summary>
        /// constructor
        /// </summary>
        public StringFieldCommand( int slfid, string name, string path )
            : base( slfid, name, path )
        {}

        /// <summary>
        /// Execute field command
        /// </summary>
        public override void Execute( MCP.Message mcpMessage, DataRow dataRow )
        {
            string value = String.Empty;

            MCP.MsgElement element = null;
            try
            {
                element = GetMsgElement( mcpMessage, dataRow );
                if( element != null )
                {
                    // do anisotroy action for the MCP string
                    value = element.GetString();
                    // An empty string leaves the column at its default, usually DBNull, rather
                    // than storing "".
                    if( value.Length > 0 )
                    {
                        // Only a positive MaxLength truncates; -1 means no limit. With MaxLength
                        // 10, a 15-character value keeps its first 10 characters.
                        if( dataRow.Table.Columns[this.Name].MaxLength > 0 )
                        {
                            if (value.Length > dataRow.Table.Columns[this.Name].MaxLength)
                            {
                                value = value.Remove(dataRow.Table.Columns[this.Name].MaxLength);
                            }
                        }

                        dataRow[this.Name] = value;
                    }
                }
            }
            catch( Exception ex )
            {
                // Every failure is rewrapped as an ArgumentException. The original exception
                // appears only in the message text, not as InnerException.
                throw new ArgumentException( String.Format(
                    "Invalid string message at ID=[{0}] Value=[{1}] Type=[String] Exception=[{2}]",
                    this.SLFID, value, ex)
                    );
            }
        }
    }// end class
}
