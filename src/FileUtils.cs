/*
 * Extracts a zip archive to disk with SharpZipLib and reports progress as the share of entries
 * processed. A first pass with ZipFile only counts the entries. A second pass streams them through
 * ZipInputStream and writes each file, replacing any existing one. Entries whose full path would
 * fall outside the extraction folder are logged and skipped.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

internal class FileUtils
{
	private const char _PATH_SEPARATOR_IN_ZIP = '/';
	private const char _SYSTEM_PATH_SEPARATOR = '\\';

	public FileUtils() {}
	private static byte[] data = new byte[2048];
	
    public static void Unzip(String path,String decomPath, ILogger logger, ProgressHandler progressDelegate)
	{
		int number_of_files = 0;
		ZipEntry entry;
		ZipFile fileChecker = new ZipFile (path);
		foreach (ZipEntry ze in fileChecker) {
			number_of_files++;
		}
		fileChecker.Close ();
		
		// An empty decomPath extracts into the current directory. Otherwise backslashes become
		// forward slashes and a trailing slash is added, so entry names can be appended directly.
		bool decompresFolder = decomPath.Length > 0;
		if (decompresFolder) {
			decomPath = decomPath.Replace(_SYSTEM_PATH_SEPARATOR, _PATH_SEPARATOR_IN_ZIP);
			if (decomPath[decomPath.Length-1] != _PATH_SEPARATOR_IN_ZIP)
			{
				decomPath += _PATH_SEPARATOR_IN_ZIP;
			}
			
			Directory.CreateDirectory(decomPath);
		}
		string basePath = Path.GetFullPath(decompresFolder ? decomPath : ".");
		// basePath always ends with a separator, so the prefix check cannot match a sibling folder
		// such as out2 when the base is out.
		if (basePath[basePath.Length-1] != Path.DirectorySeparatorChar && basePath[basePath.Length-1] != Path.AltDirectorySeparatorChar)
		{
			basePath += Path.DirectorySeparatorChar;
		}
		if (progressDelegate != null)
			progressDelegate.Invoke (0);
		int i = 0;
		Stream inputStream = File.OpenRead(path);
		ZipInputStream zipInput = new ZipInputStream(inputStream);
		string fullName = string.Empty;
		while((entry = zipInput.GetNextEntry()) != null)
		{
			fullName = entry.Name;
			
			i++;
			if (progressDelegate != null) {
				// For example, the 3rd of 4 entries reports 75; the value is clamped at 100.
				int progr = (int)((float)i / (float)number_of_files * 100);
				if (progr > 100)
					progr = 100;
				progressDelegate.Invoke (progr);
			}
			
			if (decompresFolder) {
				fullName = decomPath + fullName;
			}
			
			// Entry names with ".." segments resolve outside basePath and fail this check.
			if (!Path.GetFullPath(fullName).StartsWith(basePath, StringComparison.Ordinal))
			{
				if (logger != null)
					logger.Send ("Skip entry outside of extraction folder: " + entry.Name);
				continue;
			}
			
			string dirName = Path.GetDirectoryName(fullName);
			string fileName = Path.GetFileName(fullName);
			if(dirName.Length > 0 && !Directory.Exists(dirName))
			{
				Directory.CreateDirectory(dirName);
				if (logger != null)
					logger.Send ("Create " + dirName);
			}
			// create file
			if(fileName != String.Empty)
			{
				if (File.Exists (fullName)){
					File.Delete (fullName);
				}
				var destination = File.Create(fullName);
				Array.Clear(data, 0, data.Length);
				// Copies the current entry in 2 KB blocks until Read returns 0, which marks the
				// end of that entry.
				while(true)
				{
				    int size = zipInput.Read(data, 0, data.Length);
				    if(size > 0)
				    {
				        destination.Write(data, 0, size);
				    }
				    else { break; }
				}
				destination.Close();
			}
		}
		zipInput.Close();
		inputStream.Close();
	}
}
