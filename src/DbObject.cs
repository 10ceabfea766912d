/*
 * Describes a database schema as mutable objects: a Database holds lists of tables, views and
 * procedure or function scripts, a Table holds its columns, index and foreign keys, and TableMeta
 * copies a table and adds master, detail and many-to-many relation lists. Most members are plain
 * fields behind properties, and the few that do work normalize or resolve values when assigned.
 * DbObject.Name capitalizes a leading lowercase letter, and Column cleans its data type and
 * default value text. Key and ForeignKey look up their Column objects by case-insensitive name in
 * the assigned table, so column lists must be filled before keys are attached. SpParameter values
 * can be copied from ADO.NET DbParameter instances.
 */
using System.Collections.Generic;
using System;

namespace MiveZa.DbObjects
{
    /// <summary>
    /// enum Type of database objects: Table, View, StoreProcedure and Function 
    /// </summary>
    public enum DbObjectType
    { 
        Table,
        View,
        Procedure,
        Function 
    };

    /// <summary>
    /// Each member carries a Description attribute holding its lowercase hyphenated form, e.g.
    /// One2Many has "one-to-many".
    /// </summary>
    public enum RelationType
    {
        [System.ComponentModel.Description("none")]
        None,

        [System.ComponentModel.Description("one-to-one")]
        One2One,

        [System.ComponentModel.Description("one-to-many")]
        One2Many,

        [System.ComponentModel.Description("many-to-many")]
        Many2Many

    }

    /// <summary>
    /// database object pojo
    /// </summary>
    public class DbObject
    {
        string name;
        string alias;
        string description;

        
        public string Name
        {
            get { return name; }
            set {
                // A null or empty value is dropped silently and the previous name is kept, unlike
                // Database.Name, which throws.
                if (string.IsNullOrEmpty(value)) return;

                name = value;
                // Only an ASCII lowercase first letter is changed: "orders" becomes "Orders",
                // while "_orders" or "Orders" pass unchanged.
                if (name[0] >= 'a' && name[0] <= 'z') name = name[0].ToString().ToUpper() + name.Substring(1);
            }
        }

        public string Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }

    /// <summary>
    /// table object pojo
    /// </summary>
    public class Table : DbObject
    {
        string script;
        List<Column> columns;
        List<Index> index;
        List<ForeignKey> foreignKeys;

        public string Script
        {
            get { return script; }
            set { script = value; }
        }


        
        public List<Column> Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        public List<ForeignKey> ForeignKeys
        {
            get { return foreignKeys; }
            set { foreignKeys = value; }
        }

        public List<Index> Index
        {
            get { return index; }
            set { index = value; }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Joins the column names in list order with commas and no spaces, e.g. columns Id and Name
        /// give "Id,Name"; a null list and an empty list both give an empty string.
        /// </summary>
        public string GetColumnString()
        {
            if (columns == null) return string.Empty;
            string[] array = new string[columns.Count];
            int i = 0;
            foreach (Column c in columns)
            {
                array[i] = c.Name;
                i++;
            }
            return string.Join(",", array);
        }
    }
    /// <summary>
    /// FieldDataType object pojo
    /// </summary>
    public class FieldDataType
    {
        /// <summary>
        /// Holds the size limits of one data type; the setters store whatever values they are
        /// given.
        /// </summary>
        string dataType;
        int maxLength;
        int maxPrecision;
        int maxScale;
        int defaultLength;

        public string DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }
        public int MaxLength
        {
            get { return maxLength; }
            set { maxLength = value; }
        }
        public int MaxPrecision
        {
            get { return maxPrecision; }
            set { maxPrecision = value; }
        }
        public int MaxScale
        {
            get { return maxScale; }
            set { maxScale = value; }
        }
        public int DefaultLength
        {
            get { return defaultLength; }
            set { defaultLength = value; }
        }
    }
    /// <summary>
    /// Database object pojo
    /// </summary>
    public class Database
    {
        string name;
        List<Table> tables;
        List<View> views;
        List<ProgramScript> procedures;
        List<ProgramScript> functions;
        string connectionString;
        string dbProviderName;
        string description;

        /// <summary>
        /// Database name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { 
                 // Null, empty and whitespace-only names are rejected with ArgumentNullException;
                 // an accepted name is stored untrimmed, so " Sales " keeps its spaces.
                 if( value == null || string.IsNullOrEmpty(value.Trim()))
                    throw new ArgumentNullException("value");
                 name = value;
            }
        }

        /// <summary>
        /// Provider name, e.g. System.Data.SqlClient, Npgsql
        /// </summary>
        public string ProviderName
        {
            get { return dbProviderName; }
            set { 
                 // Same rule as Name: the provider name must contain a non-whitespace character
                 // and is stored untrimmed.
                 if( value == null || string.IsNullOrEmpty(value.Trim()))
                    throw new ArgumentNullException("value");
                 dbProviderName = value;
            }
        }

        /// <summary>
        /// connection string for the database
        /// </summary>
        public string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }

        /// <summary>
        /// table list
        /// </summary>
        public List<Table> Tables
        {
            get { return tables; }
            set { tables = value; }
        }

        public List<View> Views
        {
            get { return views; }
            set { views = value; }
        }

        public List<ProgramScript> Procedures
        {
            get { return procedures; }
            set { procedures = value; }
        }

        public List<ProgramScript> Functions
        {
            get { return functions; }
            set { functions = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }
    }

    /// <summary>
    /// Relation object pojo
    /// </summary>
    public class TableRelation
    {
        /// <summary>
        /// Master and Detail each pair a table with its joining column; the four properties are set
        /// independently.
        /// </summary>
        public Table Master { get; set; }

        public Column MasterColumn { get; set; }

        public Table Detail { get; set; }

        public Column DetailColumn { get; set; }

    }

    /// <summary>
    /// Adds a second master table with its column and the matching detail column, so a detail table
    /// tied to two masters is described by one object.
    /// </summary>
    public class Many2ManyTableRelation : TableRelation
    {
        //second
        public Table Master2 { get; set; }

        public Column Master2Column { get; set; }

        public Column Detail2Column { get; set; }
    }
    /// <summary>
    /// contains database object metadata info.
    /// </summary>
    public class DbMeta
    {
        public string Name { get; set; }
        public string DbProvider { get; set; }
        public string ConnectionString { get; set; }
        /// <summary>
        /// Entries are TableMeta rather than Table, so each can carry its relation lists.
        /// </summary>
        public List<TableMeta> Tables { get; set; }
        public List<View> Views { get; set; }
        public List<ProgramScript> Procs { get; set; }
    }

    public enum KeyType
    {
        Primary,
        Foreign
    }

    /// <summary>
    /// Depict a primary key or foreign key object
    /// </summary>
    public class Key : DbObject
    {
        string columnName;
        Column column;
        Table table;

        /// <summary>
        /// Key Column
        /// </summary>
        public Column Column
        {
            // Read-only and derived: it is resolved only when Table is assigned, so setting
            // ColumnName afterwards leaves this on the old column or null until Table is assigned
            // again.
            get { return column; }
        }

        /// <summary>
        /// Key Column Name
        /// </summary>
        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }

        /// <summary>
        /// key table, also where key column exists
        /// </summary>
        public Table Table
        {
            get { return table; }
            set { 
                table = value; 
                // ColumnName must already be set here; a missing name, a null table or a name not
                // found in table.Columns leaves Column null.
                this.column = FindColumn(columnName, table);
            }
        }

        protected static Column FindColumn( string columnName, Table table ) 
        {
            // Returns null when the name is null or empty or the table is null; otherwise
            // table.Columns must be non-null, because foreach over a null list throws
            // NullReferenceException.
            if (string.IsNullOrEmpty(columnName) || table == null) return null;
            foreach (Column c in table.Columns)
            {
                // Compare with ignoreCase true matches regardless of letter case, so "customerid"
                // finds "CustomerId"; the first match in list order wins.
                if (string.Compare(c.Name, columnName, true) == 0) return c;
            }
            return null;
        }
    }

    /// <summary>
    /// Foreign key object
    /// </summary>
    public class ForeignKey : Key
    {
        string foreignColumnName;
        string foreignTableName;
        Table foreignTable;
        Column foreignColumn;

        public string ForeignColumnName
        {
            get { return foreignColumnName; }
            set { foreignColumnName = value;
                  // Resolved against whatever ForeignTable holds now; if ForeignTable is assigned
                  // later its setter resolves again, so the two setters may be called in either
                  // order.
                  foreignColumn = FindColumn(foreignColumnName, foreignTable);
            }
        }

        public string ForeignTableName
        {
            get { return foreignTableName; }
            // Setting only the name does not resolve ForeignTable or ForeignColumn, which keep
            // their previous values.
            set { foreignTableName = value; }
        }

        public Table ForeignTable
        {
            get { return foreignTable; }
            set { 
                foreignTable = value;
                // ForeignTableName is overwritten with the table's already capitalized Name; the
                // value must not be null, since its Name is read here.
                foreignTableName = foreignTable.Name;
                foreignColumn = FindColumn(foreignColumnName, foreignTable);
            }
        }

        public Column ForeignColumn
        {
            get { return foreignColumn; }
        }
    }

    /// <summary>
    /// POJO extended from Table depicts external objects info about the table.
    /// </summary>
    public class TableMeta : Table
    {
        List<TableRelation> extendedTables;
        List<TableRelation> detailTables;
        List<TableRelation> many2manyDetailTables;

        public TableMeta()
		{
		}

        /// <summary>
        /// Copies Name, Description and the Columns list reference, so both objects share one list
        /// and edits through either are seen by both; table must be non-null. Alias, Script, Index
        /// and ForeignKeys are not copied and start null, as do the three relation lists.
        /// </summary>
        public TableMeta(Table table) 
        {
            this.Name = table.Name;
            this.Description = table.Description;
            this.Columns = table.Columns;
        }

        public List<TableRelation> ExtendedTables
        {
            get { return extendedTables; }
            set { extendedTables = value; }
        }

        public List<TableRelation> DetailTables
        {
            get { return detailTables; }
            set { detailTables = value; }
        }

        public List<TableRelation> Many2manyDetailTables
        {
            get { return many2manyDetailTables; }
            set { many2manyDetailTables = value; }
        }
    }
    
    /// <summary>
    /// Column object pojo
    /// </summary>
    public class Column : DbObject
    {
        /// <summary>
        /// Group 1 captures everything between a leading "(" and a trailing ")". Single-quoted
        /// literals are consumed whole, so parentheses inside them are ignored. Each inner "("
        /// pushes an open capture and each inner ")" pops one, failing when none is left, and the
        /// final conditional rejects unclosed ones. So "(a)(b)" does not match, because its middle
        /// ")" has nothing to pop.
        /// </summary>
        private const string RegexDefValue = @"^\(((?>'[^']*'|[^()']+|\((?<open>)|\)(?<-open>))+(?(open)(?!)))\)$";

        int no;
        string columnType;
        string type;
        bool auto;
        bool pk;
        string def;
        int len;         //max length for char and precision for numeric
        bool nullable;
        int precision;       //for numeric type, whole number(exact)
        int scale;          //for numeric type, decimal(approximately)

        public int No
        {
            get { return no; }
            set { no = value; }
        }

        public string ColumnType
        {
            get { return columnType; }
            set { columnType = value; }
        }
        
        public string DataType
        {
            get { return type; }
            set { 
                type = value;
                // The match is case-sensitive and must start after position 0, so "int
                // identity(1,1)" becomes "int" with AutoIncrement true, while "int IDENTITY" is
                // stored whole; a null value throws here.
                if (type.IndexOf("identity") > 0)
                { 
                    type = type.Split(' ')[0]; 
                    // This setter only ever turns AutoIncrement on; a later plain type leaves it
                    // true.
                    auto = true; 
                }
            }
        }

        public bool AutoIncrement
        {
            get { return auto; }
            set { auto = value; }
        }

        public bool IsPrimaryKey
        {
            get { return pk; }
            set { pk = value; }
        }

        public string DefaultValue
        {
            get { return def; }
            // The getter returns the normalized text, not the raw text that was assigned.
            set { def = formatDefaultValue( value ); }
        }

        /// <summary>
        /// Strips one outer pair of parentheses per pass while such a pair, balanced and outside quotes,
        /// wraps the whole value, e.g. "((0))" becomes "(0)" then "0", "('abc')" becomes "'abc'" and
        /// "(getdate())" becomes "getdate()". A value that is not wrapped so is kept as is; a null
        /// value makes Regex.IsMatch throw.
        /// </summary>
        private string formatDefaultValue( string value )
        {
            // Each pass removes exactly two characters, so the loop ends after at most half the
            // string's length in passes.
            while ( System.Text.RegularExpressions.Regex.IsMatch(value, RegexDefValue ))
            {
                 // The pattern is run a second time to extract group 1, the text between the
                 // stripped parentheses.
                 value = System.Text.RegularExpressions.Regex.Match( value, RegexDefValue ).Result("$1");
            }
            return value;
        }
    
        public int Length
        {
            get { return len; }
            set { len = value; }
        }
        
        public bool Nullable
        {
            get { return nullable; }
            set { nullable = value; }
        }

        public int Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        public int Scale
        {
            get { return scale; }
            set { scale = value; }
        }
    }

    public class View : DbObject
    {
        List<Column> columns;

        public List<Column> Columns
        {
            get { return columns; }
            set { columns = value; }
        }
    }

    public class ProgramScript : DbObject
    {
        List<SpParameter> parameters;

        public List<SpParameter> Parameters
        {
            get { return parameters; }
            set { parameters = value; }
        }
    }

    public class SpParameter
    {
        string name;
        string dataType;
        System.Data.ParameterDirection direction;
        bool nullable;
        int length;
        byte precision;
        byte scale;

        public SpParameter()
        {
        }

        /// <summary>
        /// Copy from generic DbParameter
        /// </summary>
        /// <param name="dbParm"></param>
        public SpParameter( System.Data.Common.DbParameter dbParm) 
        {
            this.name = dbParm.ParameterName;
            this.length = dbParm.Size;
            this.nullable = dbParm.IsNullable;
            this.direction = dbParm.Direction;
        }

        
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public System.Data.ParameterDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public bool Nullable
        {
            get { return nullable; }
            set { nullable = value; }
        }

        public int Size
        {
            get { return length; }
            set { length = value; }
        }

        public byte Precision
        {
            get { return precision; }
            set { precision = value; }
        }

        public byte Scale
        {
            get { return scale; }
            set { scale = value; }
        }
    }

    /// <summary>
    /// Generic over the concrete DbParameter type; Convert copies the same four values as the
    /// SpParameter(DbParameter) constructor, through the properties, and likewise leaves DataType,
    /// Precision and Scale unset.
    /// </summary>
    public static class SpParameterConvertor<T> where T : System.Data.Common.DbParameter
    {
        public static SpParameter Convert(T parm)
        { 
            SpParameter spParameter = new SpParameter(); 
            spParameter.Name = parm.ParameterName;
            spParameter.Size = parm.Size;
            spParameter.Nullable = parm.IsNullable;
            spParameter.Direction = parm.Direction;
            return spParameter;
        }
    }

    /// <summary>
    /// Index object
    /// </summary>
    public class Index : DbObject
    {
    }
}
