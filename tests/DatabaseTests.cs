using System.Collections.Generic;
using System.Data;
using Bux_Service;
using MySqlConnector;
using Xunit;

public class DatabaseTests
{
    Service1 service = new Service1();

    string NewTable(string name)
    {
        // Points the service's connection string at the local server; the string is left as it was
        // if it does not contain that host name.
        service.connectstr = service.connectstr.Replace("dbserver.example", "127.0.0.1");
        using (MySqlConnection conn = new MySqlConnection(service.connectstr))
        {
            conn.Open();
            // Dropping and recreating gives each run an empty table with fresh ids, and utf8mb4
            // lets the Cyrillic test values round-trip.
            new MySqlCommand("DROP TABLE IF EXISTS " + name + "; CREATE TABLE " + name
                + " (id INT AUTO_INCREMENT PRIMARY KEY, name VARCHAR(50), city VARCHAR(50)) CHARSET utf8mb4", conn).ExecuteNonQuery();
        }
        return name;
    }

    /// <summary>
    /// Column-to-value map, used both as the values Insert stores and as the conditions Update
    /// matches.
    /// </summary>
    static Dictionary<string, object> Row(string name, string city)
    {
        return new Dictionary<string, object> { { "name", name }, { "city", city } };
    }

    [Fact]
    public void InsertUpdateRefresh()
    {
        string t = NewTable("bux_job");
        long id1 = service.Insert(t, Row("Иван", "Рига"));
        long id2 = service.Insert(t, Row("Пётр", "Рига"));
        Assert.NotEqual(id1, id2);

        service.Update(t, new Dictionary<string, object> { { "city", "Москва" } }, new Dictionary<string, object> { { "id", id2 } });

        DataTable dtb = new DataTable();
        Assert.Equal(2, service.RefreshTable(t, dtb));
        Assert.Equal("Рига", dtb.Select("id = " + id1)[0]["city"]);
        Assert.Equal("Москва", dtb.Select("id = " + id2)[0]["city"]);
    }

    [Fact]
    public void UpdateTouchesOnlyRowsMatchingEveryCondition()
    {
        string t = NewTable("bux_where");
        service.Insert(t, Row("a", "x"));
        service.Insert(t, Row("a", "y"));
        service.Insert(t, Row("b", "x"));

        // Only the first row has both name a and city x, so exactly one row should change; the
        // second assert checks that it is that row.
        service.Update(t, new Dictionary<string, object> { { "city", "z" } }, Row("a", "x"));

        DataTable dtb = new DataTable();
        service.RefreshTable(t, dtb);
        Assert.Single(dtb.Select("city = 'z'"));
        Assert.Single(dtb.Select("name = 'a' AND city = 'z'"));
    }
}
