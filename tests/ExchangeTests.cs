/*
 * Tests Service1's file exchange, which reads its folder from key dir of section path_bux in
 * c:\MyKU.ini, writes uploaded bytes there and hands them back by code. The constructor writes
 * that settings file pointing at a new temp folder, and Dispose deletes both, so each test starts
 * empty.
 */
using System;
using System.Data;
using System.IO;
using Bux_Service;
using CaldeDor;
using Xunit;

public class ExchangeTests : IDisposable
{
    /// <summary>
    /// The trailing slash is needed because the tests append file names to dir directly.
    /// </summary>
    string dir = Path.Combine(Path.GetTempPath(), "bux_" + Guid.NewGuid().ToString("N")) + "/";
    Service1 service = new Service1();

    public ExchangeTests()
    {
        // [other] comes first with the same key, so a reader that ignored sections would return
        // /nowhere/.
        File.WriteAllText("c:\\MyKU.ini", "[other]\ndir=/nowhere/\n[path_bux]\ndir=" + dir + "\n");
    }

    public void Dispose()
    {
        File.Delete("c:\\MyKU.ini");
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    /// <summary>
    /// Takes alternating file names and byte arrays; an odd count would index past the end.
    /// </summary>
    static DataTable Upload(params object[] nameAndBytes)
    {
        DataTable dtb = new DataTable("Upload");
        dtb.Columns.Add("FileName", typeof(string));
        dtb.Columns.Add("b01", typeof(byte[]));
        for (int i = 0; i < nameAndBytes.Length; i += 2) dtb.Rows.Add(nameAndBytes[i], nameAndBytes[i + 1]);
        return dtb;
    }

    [Fact]
    public void EvrivikSentWritesEachRowUnderItsName()
    {
        Assert.Equal("0", service.EVRIVIK_BUX_Sent(Upload("a.csv.zip", new byte[] { 1, 2, 3 }, "b.csv.zip", new byte[] { 0, 255 })));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(dir + "a.csv.zip"));
        Assert.Equal(new byte[] { 0, 255 }, File.ReadAllBytes(dir + "b.csv.zip"));
    }

    [Fact]
    public void BuxSentWritesCodeZip()
    {
        // BUX_Sent ignores FileName and stores the bytes under the code plus .zip.
        Assert.Equal("0", service.BUX_Sent(Upload("ignored", new byte[] { 9, 8, 7 }), "K42"));
        Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(dir + "K42.zip"));
    }

    [Fact]
    public void BuxGetHandsOutOnlyTheCodesFilesOnce()
    {
        service.BUX_Sent(Upload("x", new byte[] { 5, 6 }), "K42");
        service.BUX_Sent(Upload("x", new byte[] { 7 }), "Z1");

        // BUX_Get returns only this code's file with its byte count and deletes it, so the second
        // call gets null.
        DataTable dat = service.BUX_Get("K42");
        Assert.Equal("Data_Get", dat.TableName);
        Assert.Single(dat.Rows);
        Assert.Equal("K42.zip", dat.Rows[0]["FileName"]);
        Assert.Equal(2, dat.Rows[0]["File_Size"]);
        Assert.Equal(new byte[] { 5, 6 }, (byte[])dat.Rows[0]["B01"]);
        Assert.False(File.Exists(dir + "K42.zip"));
        Assert.True(File.Exists(dir + "Z1.zip"));
        Assert.Null(service.BUX_Get("K42"));
    }

    [Fact]
    public void FolderPartsOfNamesStayInTheExchangeFolder()
    {
        Assert.Equal("0", service.EVRIVIK_BUX_Sent(Upload("../up.csv.zip", new byte[] { 1 })));
        Assert.Equal("0", service.BUX_Sent(Upload("x", new byte[] { 2 }), "../up"));
        Assert.True(File.Exists(dir + "up.csv.zip"));
        Assert.True(File.Exists(dir + "up.zip"));
        // Both uploads land in the folder as up.csv.zip and up.zip, and one call for ../up returns
        // and removes both.
        Assert.Equal(2, service.BUX_Get("../up").Rows.Count);
        Assert.Empty(Directory.GetFiles(dir));
    }

    [Fact]
    public void NoSettingsFileAnswersMinusOneAndNull()
    {
        File.Delete("c:\\MyKU.ini");
        Assert.Equal("-1", service.EVRIVIK_BUX_Sent(Upload("a", new byte[] { 1 })));
        Assert.Equal("-1", service.BUX_Sent(Upload("a", new byte[] { 1 }), "K42"));
        Assert.Null(service.BUX_Get("K42"));
    }

    [Fact]
    public void IniFileReadsKeyFromNamedSection()
    {
        Assert.Equal(dir, new IniFile("c:\\MyKU.ini").IniReadValue("path_bux", "dir"));
    }

    /// <summary>
    /// Because {0:X1} drops the leading zero of 01, the expected text has 31 characters instead of
    /// 32.
    /// </summary>
    [Fact]
    public void EncryptIsMd5Hex()
    {
        // MD5("abc") = 90 01 50 98 3c d2 4f b0 d6 96 3f 7d 28 e1 7f 72, each byte as {0:X1}
        Assert.Equal("90150983CD24FB0D6963F7D28E17F72", new Encryption().Encrypt("abc"));
    }
}
