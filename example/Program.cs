/*
 * Builds two tables, a foreign key between them and a master-detail relation, converts one Npgsql
 * parameter, then prints each object so the library's normalising shows. Names gain an upper-case
 * first letter, "int identity(1,1)" prints as int with auto-increment, and "((0))" prints as 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using MiveZa.DbObjects;
using Npgsql;

// Describes a small shop database with the schema library and prints what it computed.
var customer = new Table
{
    Name = "customer",
    Columns = new List<Column>
    {
        new Column { Name = "id", DataType = "int identity(1,1)", IsPrimaryKey = true },
        new Column { Name = "name", DataType = "varchar", Length = 100 }
    }
};
var orders = new Table
{
    Name = "orders",
    Columns = new List<Column>
    {
        new Column { Name = "id", DataType = "int identity(1,1)", IsPrimaryKey = true },
        new Column { Name = "customer_id", DataType = "int" },
        new Column { Name = "status", DataType = "int", DefaultValue = "((0))" }
    }
};
// The column name differs in case from "customer_id", but the key still resolves it because the
// lookup ignores case.
var foreignKey = new ForeignKey { Name = "fk_orders_customer", ColumnName = "CUSTOMER_ID", Table = orders };
// ForeignColumn ends up resolved whether ForeignTable is set before or after ForeignColumnName, as
// the tests show.
foreignKey.ForeignTable = customer;
foreignKey.ForeignColumnName = "id";
orders.ForeignKeys = new List<ForeignKey> { foreignKey };

var db = new Database { Name = "shop", ProviderName = "Npgsql", Tables = new List<Table> { customer, orders } };

// The relation takes the foreign key's resolved columns, so it holds the same Column instances the
// tables own.
var customerMeta = new TableMeta(customer)
{
    DetailTables = new List<TableRelation>
    {
        new TableRelation { Master = customer, MasterColumn = foreignKey.ForeignColumn, Detail = orders, DetailColumn = foreignKey.Column }
    }
};

var total = SpParameterConvertor<NpgsqlParameter>.Convert(
    new NpgsqlParameter("p_total", DbType.Decimal) { Size = 18, IsNullable = true, Direction = ParameterDirection.Output });

Console.WriteLine($"Database {db.Name} ({db.ProviderName})");
foreach (Table table in db.Tables)
{
    Console.WriteLine($"  Table {table}: {table.GetColumnString()}");
    foreach (Column c in table.Columns)
        Console.WriteLine($"    {c.Name} {c.DataType}{(c.AutoIncrement ? " auto-increment" : "")}{(c.DefaultValue != null ? " default " + c.DefaultValue : "")}");
}
// Prints Orders.Customer_id -> Customer.Id, since table and column names come back capitalised.
Console.WriteLine($"Foreign key {foreignKey.Name}: {foreignKey.Table}.{foreignKey.Column.Name} -> {foreignKey.ForeignTableName}.{foreignKey.ForeignColumn.Name}");
foreach (TableRelation r in customerMeta.DetailTables)
    Console.WriteLine($"Detail of {customerMeta.Name}: {r.Master}.{r.MasterColumn.Name} -> {r.Detail}.{r.DetailColumn.Name}");
Console.WriteLine($"Parameter {total.Name}: size {total.Size}, nullable {total.Nullable}, {total.Direction}");
foreach (RelationType type in Enum.GetValues(typeof(RelationType)))
{
    // Looks up the enum field by its name and reads its DescriptionAttribute, which gives labels
    // such as one-to-many.
    var label = (DescriptionAttribute)Attribute.GetCustomAttribute(typeof(RelationType).GetField(type.ToString()), typeof(DescriptionAttribute));
    Console.WriteLine($"Relation {type}: {label.Description}");
}
