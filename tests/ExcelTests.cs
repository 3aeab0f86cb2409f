/*
 * Checks through the fake web host that ProcessMessageFromExcel.ProcessMessage turns the
 * messages.xlsx upload into the expected Phone and Message rows and deletes the upload afterwards.
 * It also checks that a file of another kind, an empty sheet and a sheet of one column are each
 * refused with their fixed message.
 */
using System;
using System.IO;
using MessageLib;
using Xunit;

public class ExcelTests : Host
{
    private readonly string Site = Path.GetFullPath("site");

    /// <returns>where the upload of the fixture lands</returns>
    private string Upload(string FileName)
    {
        // ProcessMessage is given only Site and a file name, so each fixture is copied into this
        // folder under Site. The copy overwrites, so a rerun finds the same file.
        string Folder = Path.Combine(Site, "Upload", "CrmManagement", "MemberManagement");
        Directory.CreateDirectory(Folder);
        File.Copy(FileName, Path.Combine(Folder, FileName), true);
        return Path.Combine(Folder, FileName);
    }

    [Fact]
    public void ImportFillsPlaceholdersDropsDuplicatesAndDeletesTheUpload()
    {
        string Uploaded = Upload("messages.xlsx");
        Assert.Equal("13800000001|Dear Li, hello\n13800000002|Plain text",
            Text(new ProcessMessageFromExcel().ProcessMessage(Site, "messages.xlsx"), "Phone,Message"));
        // The upload is expected to be gone once its rows have been read.
        Assert.False(File.Exists(Uploaded));
    }

    [Fact]
    public void ImportRefusesOtherFilesEmptySheetsAndSheetsOfOneColumn()
    {
        ProcessMessageFromExcel Process = new ProcessMessageFromExcel();
        // messages.csv is never copied into the upload folder, so this refusal is expected without
        // that file being there.
        Assert.Equal("上传文件不符合接口规范！", Assert.Throws<Exception>(() => Process.ProcessMessage(Site, "messages.csv")).Message);
        Upload("empty.xlsx");
        Assert.Equal("上传文件没有发送数据！", Assert.Throws<Exception>(() => Process.ProcessMessage(Site, "empty.xlsx")).Message);
        Upload("onecolumn.xlsx");
        Assert.Equal("上传文件不符合接口规范！", Assert.Throws<Exception>(() => Process.ProcessMessage(Site, "onecolumn.xlsx")).Message);
    }
}
