/*
 * Integration tests for the data provider built from appSettings: colon-placeholder binding,
 * mapping rows to classes, NULL handling, batch inserts, transaction timeout, and binding that
 * ignores property case. Each test creates T_PROVIDER_TEST if it is absent, works on a random ID
 * and deletes its own rows again, leaving the table itself in place. BaseServiceTests also uses
 * Provider to reach the database for its own rows.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using DataProvider;
using Xunit;

namespace BackEnd.Tests
{
    public class DataProviderTests
    {
        /// <summary>
        /// Its property names match the table's columns and the :ID and :NAME placeholders used
        /// with it.
        /// </summary>
        public class Row
        {
            public int ID { get; set; }
            public string NAME { get; set; }
        }

        /// <summary>
        /// SelectList is given only an instance, so the table to read comes from this attribute.
        /// </summary>
        [ModelDescription(TableName = "T_PROVIDER_TEST")]
        public class LongRow
        {
            public long? ID { get; set; }
            public string NAME { get; set; }
        }

        /// <summary>The provider as CommonService builds it: the type named by providerName, from SERVER/USER/PWD.</summary>
        internal static IDataProvider Provider()
        {
            var settings = ConfigurationManager.AppSettings;
            // SERVER holds host, port and database separated by commas; fewer than three parts
            // makes the indexing below throw.
            string[] dsn = settings["SERVER"].Split(',');
            // utf8mb4 lets the Chinese names used in these tests round-trip.
            string conn = "Data Source=" + dsn[0] + ";Port=" + dsn[1] + ";Database=" + dsn[2] + ";User Id=" + settings["USER"]
                + ";Password=" + settings["PWD"] + ";charset='utf8mb4';SSL Mode=None;";
            // providerName is a type name in the DataProvider assembly, and that type needs a
            // constructor that takes the connection string.
            Type t = Type.GetType(settings["providerName"] + ",DataProvider");
            return (IDataProvider)Activator.CreateInstance(t, conn);
        }

        [Fact]
        public void MySqlProviderRunsAParameterisedQueryAndReturnsTheInsertedRow()
        {
            IDataProvider db = Provider();
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS T_PROVIDER_TEST (ID INT PRIMARY KEY, NAME VARCHAR(40))", null);
            int id = new Random().Next(1, int.MaxValue);
            // The provider binds :ID and :NAME from the properties of the Row object.
            db.ExecuteNonQuery("INSERT INTO T_PROVIDER_TEST (ID, NAME) VALUES (:ID, :NAME)", new Row { ID = id, NAME = "收银台" });

            object[] rows = db.ExecuteList(typeof(Row), "SELECT ID, NAME FROM T_PROVIDER_TEST WHERE ID = :ID", new Row { ID = id });

            Row row = Assert.IsType<Row>(rows.Single());
            Assert.Equal("收银台", row.NAME);
            db.ExecuteNonQuery("DELETE FROM T_PROVIDER_TEST WHERE ID = :ID", new Row { ID = id });
        }

        [Fact]
        public void MySqlProviderListsANullNumberAsZero()
        {
            IDataProvider db = Provider();
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS T_PROVIDER_TEST (ID INT PRIMARY KEY, NAME VARCHAR(40))", null);
            int id = new Random().Next(1, int.MaxValue);
            db.ExecuteNonQuery("INSERT INTO T_PROVIDER_TEST (ID, NAME) VALUES (:ID, :NAME)", new Row { ID = id, NAME = "收银台" });

            // ID is selected as NULL to show that a NULL number fills the int property with 0.
            object[] rows = db.ExecuteList(typeof(Row), "SELECT NULL AS ID, NAME FROM T_PROVIDER_TEST WHERE ID = :ID", new Row { ID = id });

            Row row = Assert.IsType<Row>(rows.Single());
            Assert.Equal(0, row.ID);
            Assert.Equal("收银台", row.NAME);
            // MAX over no rows is NULL, and ExecuteObject for int must still return 0.
            Assert.Equal(0, db.ExecuteObject(typeof(int), "SELECT MAX(ID) FROM T_PROVIDER_TEST WHERE ID < 0", null));
            db.ExecuteNonQuery("DELETE FROM T_PROVIDER_TEST WHERE ID = :ID", new Row { ID = id });
        }

        [Fact]
        public void SelectListFillsANullableLongProperty()
        {
            IDataProvider db = Provider();
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS T_PROVIDER_TEST (ID INT PRIMARY KEY, NAME VARCHAR(40))", null);
            int id = new Random().Next(1, int.MaxValue);
            db.ExecuteNonQuery("INSERT INTO T_PROVIDER_TEST (ID, NAME) VALUES (:ID, :NAME)", new Row { ID = id, NAME = "收银台" });

            object[] rows = db.GetDao().SelectList(new LongRow { ID = id });

            // The row is deleted before the assertion, so it is removed even when the assertion
            // fails.
            db.ExecuteNonQuery("DELETE FROM T_PROVIDER_TEST WHERE ID = :ID", new Row { ID = id });
            Assert.Equal(id, Assert.IsType<LongRow>(rows.Single()).ID);
        }

        [Fact]
        public void MySqlProviderBatchInsertsEveryRow()
        {
            IDataProvider db = Provider();
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS T_PROVIDER_TEST (ID INT PRIMARY KEY, NAME VARCHAR(40))", null);
            // The upper bound is int.MaxValue - 1, so id + 1 still fits in an int.
            int id = new Random().Next(1, int.MaxValue - 1);

            // Each column maps to an array of its values, one per row in the same order; the 2
            // matches the array lengths, and the result must be the number of rows inserted.
            int count = db.BatchInsert("T_PROVIDER_TEST", new Dictionary<string, object> { { "ID", new[] { id, id + 1 } }, { "NAME", new[] { "甲", "乙" } } }, 2);

            Assert.Equal(2, count);
            DataTable dt = db.ExecuteTable("SELECT NAME FROM T_PROVIDER_TEST WHERE ID IN (:ID, :NEXT) ORDER BY ID", new { ID = id, NEXT = id + 1 });
            Assert.Equal(new[] { "甲", "乙" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["NAME"]));
            db.ExecuteNonQuery("DELETE FROM T_PROVIDER_TEST WHERE ID IN (:ID, :NEXT)", new { ID = id, NEXT = id + 1 });
        }

        [Fact]
        public void ATransactionHeldPastItsTimeoutFailsAtCommitAndCommitsNothing()
        {
            IDataProvider db = Provider();
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS T_PROVIDER_TEST (ID INT PRIMARY KEY, NAME VARCHAR(40))", null);
            int id = new Random().Next(1, int.MaxValue - 1);
            // A timeout of 1 against a 2.5-second pause before the second insert: the commit must
            // then throw "操作超时", and neither row may be stored.
            db.BeginTransaction(1);
            db.ExecuteNonQuery("INSERT INTO T_PROVIDER_TEST (ID, NAME) VALUES (:ID, :NAME)", new Row { ID = id, NAME = "甲" });
            System.Threading.Thread.Sleep(2500);
            db.ExecuteNonQuery("INSERT INTO T_PROVIDER_TEST (ID, NAME) VALUES (:ID, :NAME)", new Row { ID = id + 1, NAME = "乙" });

            Exception e = Record.Exception(() => db.CommitTransaction());

            // Fresh providers do the read and the clean-up, so the check sees only what was
            // committed, and the rows are removed before the assertions run.
            DataTable dt = Provider().ExecuteTable("SELECT ID FROM T_PROVIDER_TEST WHERE ID IN (:ID, :NEXT)", new { ID = id, NEXT = id + 1 });
            Provider().ExecuteNonQuery("DELETE FROM T_PROVIDER_TEST WHERE ID IN (:ID, :NEXT)", new { ID = id, NEXT = id + 1 });
            Assert.Equal("操作超时", e?.Message);
            Assert.Equal(0, dt.Rows.Count);
        }

        [Fact]
        public void PlaceholdersBindPropertiesWhateverTheirCaseAndLongValues()
        {
            IDataProvider db = Provider();
            db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS T_PROVIDER_TEST (ID INT PRIMARY KEY, NAME VARCHAR(40))", null);
            long id = new Random().Next(1, int.MaxValue);
            // The anonymous object's lower-case id and name still bind to :ID and :NAME, and the
            // id is a long rather than an int.
            db.ExecuteNonQuery("INSERT INTO T_PROVIDER_TEST (ID, NAME) VALUES (:ID, :NAME)", new { id, name = "款台" });

            // Id, written in yet another case, binds to :ID again.
            DataTable dt = db.ExecuteTable("SELECT NAME FROM T_PROVIDER_TEST WHERE ID = :ID", new { Id = id });

            Assert.Equal("款台", dt.Rows[0]["NAME"]);
            db.ExecuteNonQuery("DELETE FROM T_PROVIDER_TEST WHERE ID = :ID", new { id });
        }
    }
}
