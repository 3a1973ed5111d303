/*
 * Scans the folder holding the executable, one level deep, for mods and prints the relative paths
 * of the PNG files under Graphics/ColorGrading in each. ScanFolderMod walks folders on disk, and
 * ScanZipMod reads .zip entry names without extracting them. Each prints a bracketed header, one
 * forward-slash path per line and a blank line, then returns its count. Main adds these counts
 * into a summary and waits for Enter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

internal class Program
{
    static void Main(string[] args)
    {
        // 获取程序所在目录，尽量不要依赖当前命令行目录。
        string currentDir = AppContext.BaseDirectory;

        // 去掉路径末尾可能存在的目录分隔符，方便后续显示。
        currentDir = currentDir.TrimEnd(
            Path.DirectorySeparatorChar,
            Path.AltDirectorySeparatorChar
        );

        Console.WriteLine("=== ColorGrading Finder ===");
        Console.WriteLine();

        int modCount = 0;
        int totalFound = 0;

        // 遍历当前目录下的所有项目，只枚举第一层。
        foreach (string path in Directory.EnumerateFileSystemEntries(currentDir))
        {
            string name = Path.GetFileName(path);

            // 跳过当前正在运行的自身 exe。
            if (string.Equals(
                path,
                Environment.ProcessPath,
                StringComparison.OrdinalIgnoreCase))
                continue;

            // 文件夹 MOD。
            if (Directory.Exists(path))
            {
                // Every folder and zip is counted, even one with no matches, so the summary's mod
                // count can be larger than the number of headers printed.
                modCount++;
                totalFound += ScanFolderMod(path, name);
                continue;
            }

            // ZIP MOD。
            if (string.Equals(
                Path.GetExtension(path),
                ".zip",
                StringComparison.OrdinalIgnoreCase))
            {
                modCount++;
                // Zip mods show their name without the extension, so "Foo.zip" prints as [Foo],
                // while folder names print unchanged.
                totalFound += ScanZipMod(
                    path,
                    Path.GetFileNameWithoutExtension(path)
                );
            }
        }

        Console.WriteLine();
        Console.WriteLine($"Found {totalFound} files in {modCount} mods.");
        Console.WriteLine();
        Console.WriteLine("Press Enter to exit...");
        Console.ReadLine();
    }

    /// <summary>
    /// 扫描解压后的文件夹 MOD。
    /// 只收集 Graphics/ColorGrading 下的 png 文件。
    /// 输出时保留文件夹内的相对路径。
    /// </summary>
    internal static int ScanFolderMod(string modPath, string modName)
    {
        int count = 0;

        // 颜色分级资源所在的位置。
        string root = Path.Combine(modPath, "Graphics", "ColorGrading");

        // 没有颜色分级目录时，不输出该 MOD。
        if (!Directory.Exists(root))
            return 0;

        Console.WriteLine($"[{modName}]");

        // AllDirectories includes PNGs in nested subfolders of ColorGrading as well.
        foreach (string filePath in
                 Directory.EnumerateFiles(root, "*.png", SearchOption.AllDirectories))
        {
            // The path is made relative to the mod folder, so its output has the same form as zip
            // entries: mod\Graphics\ColorGrading\a.png becomes Graphics/ColorGrading/a.png.
            Console.WriteLine(ToUnixPath(Path.GetRelativePath(modPath, filePath)));
            count++;
        }

        Console.WriteLine();

        return count;
    }

    /// <summary>
    /// 扫描 ZIP MOD。
    /// 规则与文件夹 MOD 相同。
    /// 不解压 ZIP，直接读取 ZIP 内部条目名。
    /// </summary>
    internal static int ScanZipMod(string zipPath, string modName)
    {
        int count = 0;

        try
        {
            using ZipArchive archive = ZipFile.OpenRead(zipPath);

            // Matches are gathered first so that the header is printed only when at least one
            // entry matches.
            var urls = new List<string>();

            // 逐条读取 ZIP 中的文件路径。
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                // Backslashes are normalized before the prefix test so that entries stored with
                // them still match.
                string entryPath =
                    ToUnixPath(entry.FullName);

                // The prefix must begin at the archive root, so a zip whose files sit inside a
                // top-level folder yields no matches.
                if (entryPath.StartsWith(
                        "Graphics/ColorGrading/",
                        StringComparison.OrdinalIgnoreCase)
                    && entryPath.EndsWith(
                        ".png",
                        StringComparison.OrdinalIgnoreCase))
                {
                    urls.Add(entryPath);
                }
            }

            // 没有找到符合条件的文件时，不输出该 MOD。
            if (urls.Count == 0)
                return 0;

            Console.WriteLine($"[{modName}]");

            foreach (string url in urls)
            {
                Console.WriteLine(url);
                count++;
            }

            Console.WriteLine();
        }
        catch (Exception ex)
        {
            // ZIP 损坏或读取失败时，只针对当前文件输出错误。
            Console.WriteLine($"[{modName}]");
            Console.WriteLine("读取 ZIP 失败: " + ex.Message);
            Console.WriteLine();
        }

        return count;
    }

    internal static string ToUnixPath(string path)
    {
        // Only backslashes change, so an already forward-slash path is returned as it was.
        return path.Replace(
            '\\',
            '/'
        );
    }
}
