/*
 * Tests drive Program's folder and ZIP scanners against temporary mod folders and archives, using
 * Capture to check both the returned file count and the printed text. Touch and MakeZip create
 * empty files and entries, because only paths matter. The last test copies the built program into
 * a temporary directory and runs it through dotnet as a child process, checking the output of a
 * whole run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

// Console 是全局的，所有测试放在同一个类中，由 xunit 逐个运行。
public class ProgramTests
{
    [Fact]
    public void FolderModListsColorGradingPngs()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string mod = Path.Combine(dir, "ModA");
        Touch(mod, "Graphics/ColorGrading/a.png");
        Touch(mod, "Graphics/ColorGrading/sub/b.png");
        // The readme.txt sits beside the images, so the expected count of 2 (a.png plus sub/b.png)
        // shows that only .png files count and that subdirectories are searched.
        Touch(mod, "Graphics/ColorGrading/readme.txt");

        var (count, output) = Capture(() => Program.ScanFolderMod(mod, "ModA"));
        Assert.Equal(2, count);
        Assert.StartsWith("[ModA]", output);
        // The path is expected relative to the mod folder and written with forward slashes.
        Assert.Contains("Graphics/ColorGrading/sub/b.png", output);
        Assert.DoesNotContain("readme", output);

        // 没有 Graphics/ColorGrading 的文件夹：返回 0，不输出。
        string plain = Directory.CreateDirectory(Path.Combine(dir, "Plain")).FullName;
        (count, output) = Capture(() => Program.ScanFolderMod(plain, "Plain"));
        Assert.Equal(0, count);
        Assert.Equal("", output);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ZipModListsColorGradingPngs()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string zip = Path.Combine(dir, "ModB.zip");
        // Only the two ColorGrading entries should match, and the Graphics/Other entry is the
        // excluded case.
        MakeZip(zip, "Graphics/ColorGrading/a.png", "Graphics/ColorGrading/x/b.png", "Graphics/Other/c.png");

        var (count, output) = Capture(() => Program.ScanZipMod(zip, "ModB"));
        Assert.Equal(2, count);
        Assert.StartsWith("[ModB]", output);
        Assert.Contains("Graphics/ColorGrading/a.png", output);
        Assert.Contains("Graphics/ColorGrading/x/b.png", output);
        Assert.DoesNotContain("Other", output);

        // 没有符合条件的条目：返回 0，不输出。
        string empty = Path.Combine(dir, "Empty.zip");
        MakeZip(empty, "Graphics/Other/c.png");
        (count, output) = Capture(() => Program.ScanZipMod(empty, "Empty"));
        Assert.Equal(0, count);
        Assert.Equal("", output);

        // 不是 ZIP 的文件：输出标题和错误，返回 0。
        string bad = Path.Combine(dir, "Bad.zip");
        // Plain text under a .zip name makes opening the archive fail, so the expected output is
        // the header followed by the error message, with a count of 0.
        File.WriteAllText(bad, "not a zip");
        (count, output) = Capture(() => Program.ScanZipMod(bad, "Bad"));
        Assert.Equal(0, count);
        Assert.StartsWith("[Bad]", output);
        Assert.Contains("读取 ZIP 失败: ", output);
        Directory.Delete(dir, true);
    }

    [Fact]
    public void RunScansItsOwnFolder()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // Only the dll and its runtimeconfig are copied, and running the program through dotnet
        // needs the runtimeconfig.
        foreach (string file in new[] { "collect_urls.dll", "collect_urls.runtimeconfig.json" })
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(dir, file));
        Touch(Path.Combine(dir, "ModA"), "Graphics/ColorGrading/a.png");
        MakeZip(Path.Combine(dir, "ModB.zip"), "Graphics/ColorGrading/b.png", "Graphics/ColorGrading/c.png");

        // 当前目录不是程序所在目录，程序仍应扫描自己所在的目录。
        var start = new ProcessStartInfo("dotnet", Path.Combine(dir, "collect_urls.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using Process process = Process.Start(start);
        // Closing input makes any read of standard input hit end of stream instead of waiting for
        // Enter.
        process.StandardInput.Close();
        // Output is read to the end before WaitForExit so that a full pipe buffer cannot stall the
        // child.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.StartsWith("=== ColorGrading Finder ===", output);
        // The expected text joins lines with \n, so it only matches output written with that line
        // ending.
        Assert.Contains("[ModA]\nGraphics/ColorGrading/a.png", output);
        Assert.Contains("[ModB]\nGraphics/ColorGrading/b.png\nGraphics/ColorGrading/c.png", output);
        // The 3 files are 1 from ModA plus 2 from ModB, across the 2 mods.
        Assert.Contains("Found 3 files in 2 mods.", output);
        Assert.Contains("Press Enter to exit...", output);
        Directory.Delete(dir, true);
    }

    // 在 MOD 文件夹中建立一个空文件（连同其上级目录）。
    private static void Touch(string mod, string relativePath)
    {
        string path = Path.Combine(mod, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "");
    }

    // 建立只含给定空条目的 ZIP。
    private static void MakeZip(string zipPath, params string[] entries)
    {
        using ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create);
        // Each entry is zero-length, and the archive is written out when it is disposed at the end
        // of the method.
        foreach (string entry in entries)
            archive.CreateEntry(entry);
    }

    // 捕获扫描期间的 Console 输出。
    private static (int, string) Capture(Func<int> scan)
    {
        TextWriter old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            // Tuple elements are evaluated left to right, so scan() finishes before the writer's
            // text is read.
            return (scan(), writer.ToString());
        }
        finally
        {
            // Restoring in finally keeps later tests writing to the real console even if scan
            // throws.
            Console.SetOut(old);
        }
    }
}
