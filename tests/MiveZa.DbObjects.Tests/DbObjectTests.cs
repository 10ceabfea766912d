/*
 * xUnit tests that fix the visible rules of the schema objects: how names and stored SQL fragments
 * are normalised on assignment, which inputs are ignored or refused, and how keys find their
 * columns by name. Several tests assign values in more than one order or compare two routes to the
 * same result, which guards against behaviour that depends on set order. Tables come from
 * MakeTable, whose lower-case column names come back capitalised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using MiveZa.DbObjects;
using Npgsql;
using Xunit;

namespace MiveZa.DbObjects.Tests
{
    public class DbObjectTests
    {
        static Table MakeTable(string name, params string[] columnNames)
        {
            var columns = new List<Column>();
            foreach (string c in columnNames) columns.Add(new Column { Name = c });
            return new Table { Name = name, Columns = columns };
        }

        [Fact]
        public void Name_UpperCasesLeadingLetterAndIgnoresNullOrEmpty()
        {
            var table = new Table { Name = "orders" };
            Assert.Equal("Orders", table.Name);

            // Null and empty names are ignored rather than stored, so the earlier value survives.
            table.Name = null;
            Assert.Equal("Orders", table.Name);
            table.Name = "";
            Assert.Equal("Orders", table.Name);

            // A leading ä stays lower-case, so the capitalising does not cover every letter.
            Assert.Equal("ärger", new Column { Name = "ärger" }.Name);
        }

        [Fact]
        public void Database_RefusesBlankNameAndProvider()
        {
            var db = new Database { Name = "shop", ProviderName = "Npgsql" };
            Assert.Equal("shop", db.Name);
            Assert.Equal("Npgsql", db.ProviderName);

            // Database is stricter than Table. Blanks, whitespace included, throw
            // ArgumentNullException and leave the previous name and provider in place, and its
            // name is not capitalised.
            foreach (string blank in new[] { null, "", "   " })
            {
                Assert.Throws<ArgumentNullException>(() => db.Name = blank);
                Assert.Throws<ArgumentNullException>(() => db.ProviderName = blank);
            }
            Assert.Equal("shop", db.Name);
            Assert.Equal("Npgsql", db.ProviderName);
        }

        [Fact]
        public void Table_JoinsColumnNames()
        {
            var table = MakeTable("customer", "id", "name");
            // Names are joined with a bare comma and no space.
            Assert.Equal("Id,Name", table.GetColumnString());
            Assert.Equal("Customer", table.ToString());

            // Columns that were never set and an empty list both give an empty string rather than
            // failing.
            Assert.Equal("", new Table().GetColumnString());
            Assert.Equal("", new Table { Columns = new List<Column>() }.GetColumnString());
        }

        [Fact]
        public void Column_DataTypeStripsIdentity()
        {
            var column = new Column { DataType = "int identity(1,1)" };
            Assert.Equal("int", column.DataType);
            Assert.True(column.AutoIncrement);

            // A value that is only the word identity is kept as it is and does not mark the column
            // auto-increment.
            var first = new Column { DataType = "identity" };
            Assert.Equal("identity", first.DataType);
            Assert.False(first.AutoIncrement);
        }

        [Fact]
        public void Column_DefaultValueStripsParentheses()
        {
            // Only parentheses that wrap the whole value are removed, one layer at a time: ((0))
            // loses two layers, ('abc') loses one.
            var column = new Column { DefaultValue = "((0))" };
            Assert.Equal("0", column.DefaultValue);

            column.DefaultValue = "('abc')";
            Assert.Equal("'abc'", column.DefaultValue);

            column.DefaultValue = "getdate";
            Assert.Equal("getdate", column.DefaultValue);

            column.DefaultValue = "(dateadd(day,(1),getdate()))";
            // Inner parentheses survive, and only the outer pair around dateadd(...) goes.
            Assert.Equal("dateadd(day,(1),getdate())", column.DefaultValue);

            // After the outer pair goes, (1)+(2) still starts with ( and ends with ), yet those
            // two are not a matching pair, so stripping stops there.
            column.DefaultValue = "((1)+(2))";
            Assert.Equal("(1)+(2)", column.DefaultValue);
        }

        [Fact]
        public void Key_ResolvesColumnCaseInsensitively()
        {
            var orders = MakeTable("orders", "Id", "CustomerId");
            var key = new Key { ColumnName = "customerid", Table = orders };
            // The lookup ignores case and returns the table's own Column instance, and an unknown
            // name yields null.
            Assert.Same(orders.Columns[1], key.Column);

            Assert.Null(new Key { ColumnName = "missing", Table = orders }.Column);
        }

        [Fact]
        public void ForeignKey_LastSetDecidesForeignColumn()
        {
            var customer = MakeTable("customer", "Id", "Name");

            var tableFirst = new ForeignKey { ForeignTable = customer, ForeignColumnName = "id" };
            Assert.Equal("Customer", tableFirst.ForeignTableName);
            Assert.Same(customer.Columns[0], tableFirst.ForeignColumn);

            // With no ForeignTable yet the column cannot be found, and setting the table
            // afterwards resolves it.
            var nameFirst = new ForeignKey { ForeignColumnName = "name" };
            Assert.Null(nameFirst.ForeignColumn);
            nameFirst.ForeignTable = customer;
            Assert.Same(customer.Columns[1], nameFirst.ForeignColumn);
        }

        [Fact]
        public void TableMeta_CopiesNameDescriptionAndColumns()
        {
            var table = MakeTable("orders", "Id");
            table.Description = "order headers";
            table.Script = "create table orders";

            var meta = new TableMeta(table);
            Assert.Equal("Orders", meta.Name);
            Assert.Equal("order headers", meta.Description);
            // The columns list is shared, not copied, and Script is not carried over.
            Assert.Same(table.Columns, meta.Columns);
            Assert.Null(meta.Script);
        }

        [Fact]
        public void SpParameter_CopiesFromDbParameter()
        {
            var parameter = new NpgsqlParameter("p_total", DbType.Decimal)
            {
                Size = 18,
                IsNullable = true,
                Direction = ParameterDirection.InputOutput
            };

            // The constructor and the generic convertor must produce identical values from the
            // same parameter.
            foreach (SpParameter sp in new[] { new SpParameter(parameter), SpParameterConvertor<NpgsqlParameter>.Convert(parameter) })
            {
                Assert.Equal("p_total", sp.Name);
                Assert.Equal(18, sp.Size);
                Assert.True(sp.Nullable);
                Assert.Equal(ParameterDirection.InputOutput, sp.Direction);
            }
        }

        [Fact]
        public void RelationType_HasReadableLabels()
        {
            var labels = new List<string>();
            foreach (RelationType type in Enum.GetValues(typeof(RelationType)))
            {
                var field = typeof(RelationType).GetField(type.ToString());
                labels.Add(((DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute))).Description);
            }
            // Labels come in the order Enum.GetValues returns, which is by underlying value.
            Assert.Equal(new[] { "none", "one-to-one", "one-to-many", "many-to-many" }, labels);
        }
    }
}
