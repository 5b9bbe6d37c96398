/*
 * Static helpers for a Windows Forms program: a content-addressed file cache named by SHA-1 hex,
 * serialization round trips, text and number formatting driven by StringTable lookups, registry
 * settings, file and image utilities, and two background log pipelines. Instance methods
 * EnqueueLogText and EnqueueLogBytes fill logQueue, which RunLogWriter drains about every five
 * seconds into a rotating file. Static LogMessage and QueueUdpMessage fill udpQueue, which
 * RunUdpSender drains only after StartUdpThread has run. Both writer loops stop once
 * GlobalObjects.ForceClosing is set. cacheDirectory starts empty, so the methods that build paths
 * from it need it assigned first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using EasyConfConnectLibV2.Net.Models;
using GlobalSharedDataLib.GalmeTo.Models;
using Microsoft.Win32;

public sealed class AppUtilities
{
	internal static bool isConfigured;

	internal static string configurationName;

	internal static string secondaryText = "";

	internal static string cacheDirectory = "";

	internal static string tertiaryText = "";

	/// <summary>
	/// Set to true by SaveToCache only when it writes a new cache file; nothing in this class sets
	/// it back to false after the static constructor.
	/// </summary>
	internal static bool wroteFile;

	/// <summary>
	/// Has 256 entries, one per byte value. Each entry packs two characters: the first in the low
	/// 16 bits and the second in the high 16 bits. BuildHexLookup fills it and BytesToHex unpacks
	/// it.
	/// </summary>
	private static readonly uint[] hexLookup;

	/// <summary>
	/// Log rotation threshold, compared against bytes as value * 1000 * 1000. The default of 100
	/// rotates once the file exceeds 100,000,000 bytes.
	/// </summary>
	internal static int maxFileSizeMb;

	/// <summary>
	/// Serves as both the pending UDP message buffer and its lock. QueueUdpMessage keeps it to at
	/// most 101 entries.
	/// </summary>
	private static List<string> udpQueue;

	private static Thread udpThread;

	/// <summary>
	/// Created lazily under the logQueue lock by the first enqueue, so each instance gets at most
	/// one writer thread.
	/// </summary>
	private Thread logThread;

	/// <summary>
	/// Per-instance buffer that is also the lock object. The enqueue methods cap it at 1000 entries
	/// by dropping the oldest.
	/// </summary>
	private List<LogEntry> logQueue;

	/// <summary>
	/// Throws on null text or a negative maxLength. For example, "abcdef" with 3 gives "abc", and a
	/// maxLength past the end returns the whole string.
	/// </summary>
	public static string TruncateText(string text, int maxLength)
	{
		return text.Substring(0, Math.Min(text.Length, maxLength));
	}

	/// <summary>
	/// Compares count bytes natively. MemoryEquals calls it only after checking that both lengths
	/// match, so count never exceeds either array.
	/// </summary>
	[DllImport("msvcrt.dll", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]
	private static extern int MemCompare(byte[] first, byte[] second, long count);

	[DllImport("shell32.dll", EntryPoint = "SHChangeNotify", CharSet = CharSet.Auto, SetLastError = true)]
	public static extern void SHChangeNotify(uint eventId, uint flags, nint item1, nint item2);

	public AppUtilities()
	{
		logThread = null;
		logQueue = new List<LogEntry>();
	}

	/// <summary>
	/// Runs once before the first static member is used. Building hexLookup here means BytesToHex
	/// can rely on it being filled.
	/// </summary>
	static AppUtilities()
	{
		isConfigured = false;
		configurationName = StringTable.Get(-1219202068);
		secondaryText = string.Empty;
		cacheDirectory = string.Empty;
		tertiaryText = string.Empty;
		wroteFile = false;
		hexLookup = BuildHexLookup();
		maxFileSizeMb = 100;
		udpQueue = new List<string>();
	}

	/// <summary>
	/// Probes writability by creating the directory if needed, then writing a three-byte file and
	/// deleting it. Returns true only when the file existed after the write and the delete
	/// succeeded. Any exception, including the one CreateDirectory throws for an empty
	/// cacheDirectory, yields false.
	/// </summary>
	internal static bool TestWriteAccess()
	{
		try
		{
			if (!Directory.Exists(cacheDirectory))
			{
				Directory.CreateDirectory(cacheDirectory);
			}
			// The probe name is appended by plain concatenation, so cacheDirectory and the
			// looked-up name must form a valid path as they stand.
			string text = cacheDirectory + StringTable.Get(-1219202528);
			if (File.Exists(text))
			{
				File.Delete(text);
			}
			File.WriteAllBytes(text, new byte[3] { 0, 1, 2 });
			if (File.Exists(text))
			{
				File.Delete(text);
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Stores data in a file named after the hex SHA-1 of its contents and hands that digest back
	/// through hash. After the method, data always refers to null, because the clearing step comes
	/// after the try/catch; this releases the caller's reference even when the write fails.
	/// </summary>
	internal static void SaveToCache(ref byte[] data, ref byte[] hash)
	{
		try
		{
			// Arrays of ten bytes or fewer are skipped entirely, and the caller's hash is left
			// unchanged.
			if (data != null && data.Length > 10)
			{
				hash = ComputeSha1(data);
				if (!Directory.Exists(cacheDirectory))
				{
					Directory.CreateDirectory(cacheDirectory);
				}
				string text = cacheDirectory + StringTable.Get(-1219202480) + BytesToHexString(hash) + StringTable.Get(-1219224809);
				// Equal hashes mean equal content here, so an existing file is kept as is and
				// wroteFile is not set.
				if (!File.Exists(text))
				{
					File.WriteAllBytes(text, data);
					wroteFile = true;
				}
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
		data = null;
	}

	/// <summary>
	/// Formats each value 0–255 with a StringTable format string and keeps its first two
	/// characters. The format must produce at least two characters, or text[1] throws inside the
	/// static constructor. For example, a result c0c1 is stored as c0 + (c1 &lt;&lt; 16).
	/// </summary>
	private static uint[] BuildHexLookup()
	{
		uint[] array = new uint[256];
		for (int i = 0; i < 256; i++)
		{
			string text = i.ToString(StringTable.Get(-1219202472));
			array[i] = text[0] + ((uint)text[1] << 16);
		}
		return array;
	}

	/// <summary>
	/// Emits exactly two characters per byte with no separators, so n bytes give 2n characters. A
	/// null array throws. The cache file names use BytesToHexString instead of this method.
	/// </summary>
	internal static string BytesToHex(byte[] bytes)
	{
		uint[] array = hexLookup;
		char[] array2 = new char[bytes.Length * 2];
		for (int i = 0; i < bytes.Length; i++)
		{
			uint num = array[bytes[i]];
			array2[2 * i] = (char)num;
			array2[2 * i + 1] = (char)(num >> 16);
		}
		return new string(array2);
	}

	/// <summary>
	/// Shields two substrings by swapping them for placeholders, turns every remaining invalid
	/// file-name character into '_', then swaps the placeholders back. Input that already contains
	/// a placeholder string comes back with it converted as well. A null input fails inside the try
	/// and is returned unchanged.
	/// </summary>
	internal static string SanitizeFileName(string fileName)
	{
		string text = fileName;
		try
		{
			text = text.Replace(StringTable.Get(-1219202480), StringTable.Get(-1219202481));
			text = text.Replace(StringTable.Get(-1219230046), StringTable.Get(-1219202438));
			char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
			for (int i = 0; i < invalidFileNameChars.Length; i++)
			{
				char oldChar = invalidFileNameChars[i];
				text = text.Replace(oldChar, '_');
			}
			text = text.Replace(StringTable.Get(-1219202481), StringTable.Get(-1219202480));
			text = text.Replace(StringTable.Get(-1219202438), StringTable.Get(-1219230046));
		}
		catch
		{
		}
		return text;
	}

	/// <summary>
	/// Rounds by scaling with 10^decimals, converting to int and dividing back. Convert.ToInt32
	/// rounds ties to even, so 2.46 with one decimal becomes 24.6, then 25, then 2.5, while 0.25
	/// becomes 2.5, then 2, then 0.2. Values whose scaled form exceeds the int range throw
	/// OverflowException uncaught; with three decimals that limit is about 2,147,483. Negative
	/// decimals take the three-place branch.
	/// </summary>
	internal static string FormatNumber(double value, int decimals)
	{
		string text = StringTable.Get(-1219218013);
		switch (decimals)
		{
		case 0:
		{
			int num = Convert.ToInt32(value);
			text = string.Format(StringTable.Get(-1219202402), num);
			break;
		}
		case 1:
			text = string.Format(StringTable.Get(-1219202428), Convert.ToInt32(value * 10.0) / 10.0);
			break;
		case 2:
			text = string.Format(StringTable.Get(-1219202378), Convert.ToInt32(value * 100.0) / 100.0);
			break;
		default:
			text = string.Format(StringTable.Get(-1219202393), Convert.ToInt32(value * 1000.0) / 1000.0);
			break;
		}
		// A result equal to one particular string, or one that is only whitespace, is replaced by
		// the same fallback text the method starts with.
		if (text == StringTable.Get(-1219202345) || text.Trim() == string.Empty)
		{
			text = StringTable.Get(-1219218013);
		}
		return text;
	}

	/// <summary>
	/// Copies through an XmlSerializer round trip, so only members XmlSerializer handles survive.
	/// Any failure, such as a type without a parameterless constructor, is swallowed and returns
	/// null.
	/// </summary>
	internal static T XmlDeepCopy<T>(T source) where T : class
	{
		if (source == null)
		{
			return null;
		}
		T val = default(T);
		try
		{
			using MemoryStream memoryStream = new MemoryStream();
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
			xmlSerializer.Serialize(memoryStream, source);
			memoryStream.Position = 0L;
			val = (T)xmlSerializer.Deserialize(memoryStream);
		}
		catch
		{
		}
		return val;
	}

	/// <summary>
	/// BinaryFormatter serializes the whole object graph, including private fields and shared
	/// references, but every type in it must be serializable. Any failure returns default(T).
	/// </summary>
	internal static T BinaryDeepCopy<T>(T source)
	{
		if (source == null)
		{
			return default(T);
		}
		T val = default(T);
		try
		{
			using MemoryStream memoryStream = new MemoryStream();
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(memoryStream, source);
			memoryStream.Position = 0L;
			val = (T)binaryFormatter.Deserialize(memoryStream);
		}
		catch
		{
		}
		return val;
	}

	/// <summary>
	/// Returns the serialized bytes, or null if serialization throws.
	/// </summary>
	internal static byte[] SerializeBinary(object source)
	{
		byte[] result = null;
		try
		{
			using MemoryStream memoryStream = new MemoryStream();
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(memoryStream, source);
			result = memoryStream.ToArray();
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Returns the XML bytes for T, or null on any failure.
	/// </summary>
	internal static byte[] SerializeXml<T>(T source)
	{
		byte[] result = null;
		try
		{
			using MemoryStream memoryStream = new MemoryStream();
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
			xmlSerializer.Serialize(memoryStream, source);
			result = memoryStream.ToArray();
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// The inverse of SerializeBinary. Null input or undecodable bytes give null.
	/// </summary>
	internal static object DeserializeBinary(byte[] data)
	{
		object result = null;
		if (data == null)
		{
			return null;
		}
		try
		{
			using MemoryStream memoryStream = new MemoryStream(data);
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			memoryStream.Position = 0L;
			result = binaryFormatter.Deserialize(memoryStream);
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Returns object, so callers cast to T. Malformed XML or a type mismatch yields null.
	/// </summary>
	internal static object DeserializeXml<T>(byte[] data)
	{
		object result = null;
		if (data == null)
		{
			return null;
		}
		try
		{
			using MemoryStream memoryStream = new MemoryStream(data);
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
			result = xmlSerializer.Deserialize(memoryStream);
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Produces year * 1000 + day-of-year. Because DayOfYear is at most 366, keys sort in calendar
	/// order; day 32 of a year, for example, gives year * 1000 + 32.
	/// </summary>
	internal static int GetDateKey(DateTime date)
	{
		return date.Year * 1000 + date.DayOfYear;
	}

	/// <summary>
	/// Applies eight replacements in a fixed order, and each one sees the output of the previous
	/// ones, so reordering them can change the result. A null argument throws.
	/// </summary>
	internal static string NormalizeText(string text)
	{
		text = text.Replace(StringTable.Get(-1219231353), StringTable.Get(-1219202338));
		text = text.Replace(StringTable.Get(-1219202364), StringTable.Get(-1219202356));
		text = text.Replace(StringTable.Get(-1219202318), StringTable.Get(-1219202310));
		text = text.Replace(StringTable.Get(-1219229700), StringTable.Get(-1219202336));
		text = text.Replace(StringTable.Get(-1219202794), StringTable.Get(-1219202786));
		text = text.Replace(StringTable.Get(-1219230046), StringTable.Get(-1219202812));
		text = text.Replace(StringTable.Get(-1219202806), StringTable.Get(-1219202766));
		text = text.Replace(StringTable.Get(-1219222133), StringTable.Get(-1219202760));
		return text;
	}

	/// <summary>
	/// Repeats the removal until no occurrence remains, in case a removal joins pieces into a new
	/// match. Returns true for input that is empty or consists only of that string. A null argument
	/// throws.
	/// </summary>
	internal static bool IsEmptyAfterStrip(string text)
	{
		while (text.Contains(StringTable.Get(-1219231353)))
		{
			text = text.Replace(StringTable.Get(-1219231353), string.Empty);
		}
		if (text == string.Empty)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Format arguments 0 to 5 are year, month, day, hour, minute and second, in that order.
	/// </summary>
	internal static string FormatDateTime(DateTime dateTime)
	{
		return string.Format(StringTable.Get(-1219202770), dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
	}

	internal static string FormatDate(DateTime date)
	{
		return string.Format(StringTable.Get(-1219202692), date.Year, date.Month, date.Day);
	}

	/// <summary>
	/// Uses only the Hours component, so whole days are dropped: one day and two hours shows as 2.
	/// The parts are not zero-padded.
	/// </summary>
	internal static string FormatTimeSpan(TimeSpan span)
	{
		string text = span.Hours.ToString();
		text += StringTable.Get(-1219202657);
		text += span.Minutes.ToString();
		text += StringTable.Get(-1219202682);
		text += span.Seconds.ToString();
		return text + StringTable.Get(-1219202674);
	}

	/// <summary>
	/// Starts the path through the shell, so a document or folder opens with its associated
	/// handler. Every exception, whether from starting the process or afterwards, is swallowed.
	/// </summary>
	public void OpenPath(string path)
	{
		try
		{
			Process process = new Process
			{
				StartInfo = new ProcessStartInfo(path)
				{
					RedirectStandardOutput = false,
					UseShellExecute = true,
					CreateNoWindow = false
				}
			};
			process.Start();
			process.StandardOutput.ReadToEnd();
		}
		catch
		{
		}
	}

	/// <summary>
	/// FileShare.ReadWrite lets this open files that other processes still hold open for writing.
	/// The length is cast to int, which limits the size to about 2 GB. Returns null for a missing
	/// file or any error.
	/// </summary>
	public byte[] ReadAllBytesShared(string path)
	{
		try
		{
			if (File.Exists(path))
			{
				using BinaryReader binaryReader = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
				byte[] array = new byte[binaryReader.BaseStream.Length];
				binaryReader.Read(array, 0, (int)binaryReader.BaseStream.Length);
				return array;
			}
		}
		catch
		{
			return null;
		}
		return null;
	}

	/// <summary>
	/// File.Create truncates an existing file. Any exception, including a null data array, returns
	/// false instead of propagating.
	/// </summary>
	public bool WriteAllBytesSafe(string path, byte[] data)
	{
		try
		{
			using (FileStream fileStream = File.Create(path))
			{
				fileStream.Write(data, 0, data.Length);
				fileStream.Close();
				return true;
			}
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Returns true when the file is read-only, missing (FileNotFoundException is an IOException),
	/// or cannot be opened exclusively because it is in use. Returns false only when an exclusive
	/// open and a one-byte read both succeed. Exceptions other than IOException propagate.
	/// </summary>
	internal static bool IsFileWritable(string path)
	{
		try
		{
			if ((File.GetAttributes(path) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
			{
				return true;
			}
			using FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
			try
			{
				fileStream.ReadByte();
				return false;
			}
			catch (IOException)
			{
				return true;
			}
			finally
			{
				fileStream.Close();
				fileStream.Dispose();
			}
		}
		catch (IOException)
		{
			return true;
		}
	}

	/// <summary>
	/// Searches only the subdirectories of directory, depth first, and never the directory's own
	/// files; CollectFiles adds those. An exception stops the loop at that level silently, and
	/// results already added are kept. Duplicates are not filtered.
	/// </summary>
	internal static void FindFilesRecursive(string directory, string pattern, List<string> results)
	{
		try
		{
			if (Directory.Exists(directory))
			{
				string[] directories = Directory.GetDirectories(directory);
				foreach (string text in directories)
				{
					string[] files = Directory.GetFiles(text, pattern);
					string[] array = files;
					foreach (string item in array)
					{
						results.Add(item);
					}
					FindFilesRecursive(text, pattern, results);
				}
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Adds the top-level matches first, then the recursive matches, so results are ordered parent
	/// first.
	/// </summary>
	internal static void CollectFiles(string directory, string pattern, List<string> results)
	{
		try
		{
			if (Directory.Exists(directory))
			{
				string[] files = Directory.GetFiles(directory, pattern);
				string[] array = files;
				foreach (string item in array)
				{
					results.Add(item);
				}
				FindFilesRecursive(directory, pattern, results);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Passes the button width minus 2, and FitFontToWidth subtracts 6 more, so the text must fit
	/// within width - 8 pixels. The font never shrinks below 5 points.
	/// </summary>
	internal static void SetButtonText(Form form, Button button, string text)
	{
		button.Text = text;
		button.Font = FitFontToWidth(form, button.Font, text, button.Size.Width - 2, 5);
	}

	/// <summary>
	/// Measures with a hidden AutoSize label temporarily added to form, shrinking by 0.05 points
	/// per step until the text fits or the size reaches minSize. Going from 9 to 8 points takes 20
	/// steps. The new Font keeps only the family and size, so styles such as bold are lost once any
	/// shrinking happens. Text that already fits returns the original font.
	/// </summary>
	internal static Font FitFontToWidth(Form form, Font font, string text, int maxWidth, int minSize)
	{
		Label label = new Label();
		label.AutoSize = true;
		label.Font = font;
		label.Text = text;
		label.Visible = false;
		form.Controls.Add(label);
		maxWidth -= 6;
		float size = label.Font.Size;
		while (label.Size.Width > maxWidth && label.Font.Size > minSize)
		{
			size -= 0.05f;
			label.Font = new Font(label.Font.FontFamily, size);
		}
		Font result = label.Font;
		form.Controls.Remove(label);
		return result;
	}

	/// <summary>
	/// Splits on backslash only. A trailing backslash returns an empty string, and forward slashes
	/// are not treated as separators.
	/// </summary>
	internal static string GetLastPathSegment(string path)
	{
		string[] array = path.Split(new char[1] { '\\' });
		if (array.Length != 0)
		{
			return array[array.Length - 1];
		}
		return string.Empty;
	}

	/// <summary>
	/// Rejoins every segment except the last using a looked-up separator, then drops the final
	/// trailing character. A path without a backslash makes Remove(-1) throw, and the catch returns
	/// empty. A rebuilt path that does not exist also returns empty.
	/// </summary>
	internal static string GetExistingParentPath(string path)
	{
		try
		{
			string[] array = path.Split(new char[1] { '\\' });
			string text = string.Empty;
			for (int i = 0; i < array.Length - 1; i++)
			{
				text = text + array[i] + StringTable.Get(-1219202480);
			}
			text = text.Remove(text.Length - 1);
			if (Directory.Exists(text))
			{
				return text;
			}
		}
		catch
		{
		}
		return string.Empty;
	}

	/// <summary>
	/// Copies recursively without overwriting. File.Copy throws for a destination that already
	/// exists, and that file is skipped, so existing targets keep their content. Errors while
	/// listing the source are not caught.
	/// </summary>
	public static void CopyDirectory(string sourceDirectory, string targetDirectory)
	{
		if (!Directory.Exists(targetDirectory))
		{
			Directory.CreateDirectory(targetDirectory);
		}
		string[] files = Directory.GetFiles(sourceDirectory);
		foreach (string text in files)
		{
			string fileName = Path.GetFileName(text);
			string destFileName = Path.Combine(targetDirectory, fileName);
			try
			{
				File.Copy(text, destFileName);
			}
			catch
			{
			}
		}
		string[] directories = Directory.GetDirectories(sourceDirectory);
		foreach (string text2 in directories)
		{
			string directoryName = Path.GetFileName(text2);
			string text3 = Path.Combine(targetDirectory, directoryName);
			CopyDirectory(text2, text3);
		}
	}

	/// <summary>
	/// A 64-bit process, or a non-empty value in one looked-up variable, selects the first path
	/// variable; otherwise the second is used. Returns null when the chosen variable is undefined.
	/// </summary>
	internal static string GetProgramFilesPath()
	{
		if (8 == IntPtr.Size || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable(StringTable.Get(-1219202634))))
		{
			return Environment.GetEnvironmentVariable(StringTable.Get(-1219202647));
		}
		return Environment.GetEnvironmentVariable(StringTable.Get(-1219202623));
	}

	internal static string GetProgramFilesX86Path()
	{
		return Environment.GetEnvironmentVariable(StringTable.Get(-1219202623));
	}

	/// <summary>
	/// Falls back to the CommonApplicationData folder only when the variable is undefined (null).
	/// An empty value is returned as is.
	/// </summary>
	internal static string GetCommonDataPath()
	{
		string path = Environment.GetEnvironmentVariable(StringTable.Get(-1219202562));
		if (path == null)
		{
			path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		}
		return path;
	}

	/// <summary>
	/// The first call starts the writer thread and then logs a startup line through
	/// LogInstanceMessage, which calls back into this method. Monitor locks are reentrant on the
	/// same thread, and logThread is already assigned, so that nested call only queues. Over 1000
	/// entries, the oldest are dropped and their fields cleared.
	/// </summary>
	public void EnqueueLogText(string text)
	{
		lock (logQueue)
		{
			if (logThread == null)
			{
				logThread = new Thread(RunLogWriter);
				logThread.IsBackground = true;
				logThread.Priority = ThreadPriority.BelowNormal;
				logThread.Start();
				LogInstanceMessage(string.Format(StringTable.Get(-1219202580), Application.ExecutablePath));
			}
			logQueue.Add(new LogEntry(text, null));
			while (logQueue.Count > 1000)
			{
				logQueue[0].Data = null;
				logQueue[0].Text = null;
				logQueue.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Same queueing and cap as EnqueueLogText, but no startup line is logged.
	/// </summary>
	public void EnqueueLogBytes(byte[] data)
	{
		lock (logQueue)
		{
			if (logThread == null)
			{
				logThread = new Thread(RunLogWriter);
				logThread.IsBackground = true;
				logThread.Priority = ThreadPriority.BelowNormal;
				logThread.Start();
			}
			logQueue.Add(new LogEntry(null, data));
			while (logQueue.Count > 1000)
			{
				logQueue[0].Data = null;
				logQueue[0].Text = null;
				logQueue.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Each pass sleeps up to 50 × 100 ms = 5 s, waking early when ForceClosing is set. It then
	/// rotates the file if needed and writes a snapshot of the queue. The wait handle is never
	/// signaled and serves only as a timed sleep. The exit check comes after the write, so one
	/// final flush happens after closing begins.
	/// </summary>
	public void RunLogWriter()
	{
		EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
		while (true)
		{
			try
			{
				for (int i = 0; i < 50; i++)
				{
					eventWaitHandle.WaitOne(100);
					if (GlobalObjects.ForceClosing)
					{
						break;
					}
				}
				try
				{
					string directory = Process.GetCurrentProcess().MainModule.FileName;
					directory = Path.GetDirectoryName(directory);
					string text = directory + StringTable.Get(-1219203066);
					// The log file path is taken from GlobalObjects.ApplicationRootPath.
					text = Path.Combine(GlobalObjects.ApplicationRootPath, StringTable.Get(-1219203016));
					if (File.Exists(text))
					{
						FileInfo fileInfo = new FileInfo(text);
						// Rotation keeps four backups: the oldest is deleted, each remaining
						// backup moves one slot older, and the live file becomes the first backup,
						// so the append below starts a fresh file.
						if (fileInfo.Length > maxFileSizeMb * 1000 * 1000)
						{
							string text2 = text + StringTable.Get(-1219202978);
							string text3 = text + StringTable.Get(-1219203004);
							string text4 = text + StringTable.Get(-1219202999);
							string text5 = text + StringTable.Get(-1219202946);
							if (File.Exists(text5))
							{
								File.Delete(text5);
							}
							if (File.Exists(text4))
							{
								File.Move(text4, text5);
							}
							if (File.Exists(text3))
							{
								File.Move(text3, text4);
							}
							if (File.Exists(text2))
							{
								File.Move(text2, text3);
							}
							File.Move(text, text2);
						}
					}
					// The queue is copied and cleared under the lock, and the disk writes happen
					// outside it, so enqueuers never wait on file I/O.
					List<LogEntry> list = new List<LogEntry>();
					lock (logQueue)
					{
						foreach (LogEntry item in logQueue)
						{
							list.Add(item);
						}
						logQueue.Clear();
					}
					using StreamWriter streamWriter = new StreamWriter(text, append: true);
					foreach (LogEntry item2 in list)
					{
						if (item2.Text != null)
						{
							streamWriter.WriteLine(item2.Text);
						}
						else
						{
							// Byte entries are decoded as UTF-8 before writing.
							streamWriter.WriteLine(Encoding.UTF8.GetString(item2.Data));
						}
						item2.Data = null;
						item2.Text = null;
					}
					streamWriter.Close();
				}
				catch
				{
				}
				if (GlobalObjects.ForceClosing)
				{
					break;
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Builds GlobalObjects.Language2 in three layers. First, the base language (matched by a
	/// looked-up name with IsOriginalLanguage) defines the full key set. Next, the current
	/// language's reference language overwrites non-empty texts. Finally, the current language
	/// overwrites non-empty texts. Keys missing from the base are never added. When several
	/// languages match a name, the last one in the list wins, because the loops do not break.
	/// </summary>
	internal static void LoadLanguageDictionary()
	{
		LanguageClass languageClass = new LanguageClass();
		foreach (LanguageClass language in GlobalObjects.Languages)
		{
			if (language.LanguageName == GlobalObjects.LanguageName)
			{
				languageClass = language;
			}
		}
		LanguageClass languageClass2 = new LanguageClass();
		foreach (LanguageClass language2 in GlobalObjects.Languages)
		{
			if (language2.LanguageName == languageClass.ReferenceLanguageName)
			{
				languageClass2 = language2;
			}
		}
		LanguageClass languageClass3 = new LanguageClass();
		foreach (LanguageClass language3 in GlobalObjects.Languages)
		{
			if (language3.LanguageName == StringTable.Get(-1219202973) && language3.IsOriginalLanguage)
			{
				languageClass3 = language3;
			}
		}
		GlobalObjects.Language2 = new Dictionary<string, string>();
		foreach (LanguageClass.LanguageEntry languageEntry in languageClass3.languageEntries)
		{
			if (!GlobalObjects.Language2.TryGetValue(languageEntry.Identifier, out var _))
			{
				GlobalObjects.Language2.Add(languageEntry.Identifier, languageEntry.LanguageText);
			}
		}
		foreach (LanguageClass.LanguageEntry languageEntry2 in languageClass2.languageEntries)
		{
			if (languageEntry2.LanguageText != string.Empty && GlobalObjects.Language2.TryGetValue(languageEntry2.Identifier, out var _))
			{
				GlobalObjects.Language2[languageEntry2.Identifier] = languageEntry2.LanguageText;
			}
		}
		foreach (LanguageClass.LanguageEntry languageEntry3 in languageClass.languageEntries)
		{
			if (languageEntry3.LanguageText != string.Empty && GlobalObjects.Language2.TryGetValue(languageEntry3.Identifier, out var _))
			{
				GlobalObjects.Language2[languageEntry3.Identifier] = languageEntry3.LanguageText;
			}
		}
		List<string> list = new List<string>();
		foreach (string key in GlobalObjects.Language2.Keys)
		{
			list.Add(key);
		}
		// Makes every value unique so that FindLanguageKey can reverse-map text to keys. Each time
		// a duplicate is found, one copy gets a suffix s and the scan restarts. For keys A, B and
		// C all holding "Save", the result is A = Save+s+s, B = Save+s and C = Save. Each scan is
		// O(n²).
		bool repeat;
		do
		{
			repeat = true;
			bool suffixAdded;
			int i;
			do
			{
				suffixAdded = false;
				for (i = 0; i < list.Count; i++)
				{
					for (int j = 0; j < list.Count; j++)
					{
						if (i != j && GlobalObjects.Language2[list[i]] == GlobalObjects.Language2[list[j]])
						{
							GlobalObjects.Language2[list[i]] = GlobalObjects.Language2[list[j]] + StringTable.Get(-1219231353);
							suffixAdded = true;
							break;
						}
					}
					if (suffixAdded)
					{
						break;
					}
				}
			}
			while (suffixAdded);
			if (!suffixAdded)
			{
				repeat = false;
			}
		}
		while (repeat);
	}

	/// <summary>
	/// Reverse lookup by linear search over Language2. When no value matches, it returns the input
	/// text itself.
	/// </summary>
	internal static string FindLanguageKey(string text)
	{
		foreach (string key in GlobalObjects.Language2.Keys)
		{
			string value = "";
			if (GlobalObjects.Language2.TryGetValue(key, out value) && value == text)
			{
				return key;
			}
		}
		return text;
	}

	/// <summary>
	/// Keeps the aspect ratio with integer math: 1920×1080 at width 960 gives 1080 * 960 / 1920 =
	/// 540. A zero-width image gives height 0, and the Bitmap constructor rejects that. The input
	/// image is disposed, so callers must not use it afterwards.
	/// </summary>
	internal static Image ResizeImage(Image image, int width)
	{
		int num = 0;
		if (image.Width != 0)
		{
			num = image.Height * width / image.Width;
		}
		Bitmap bitmap = new Bitmap(width, num, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		using (Graphics graphics = Graphics.FromImage(bitmap))
		{
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			graphics.Clear(Color.Transparent);
			graphics.DrawImage(image, new Rectangle(0, 0, width, num), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
		}
		image.Dispose();
		return bitmap;
	}

	/// <summary>
	/// Matches the MIME type exactly and case-sensitively. Returns null when no encoder matches.
	/// </summary>
	internal static System.Drawing.Imaging.ImageCodecInfo FindImageEncoder(string mimeType)
	{
		var imageEncoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
		for (int i = 0; i < imageEncoders.Length; i++)
		{
			if (imageEncoders[i].MimeType == mimeType)
			{
				return imageEncoders[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns a 20-byte digest, which BytesToHexString turns into the cache file name.
	/// </summary>
	internal static byte[] ComputeSha1(byte[] data)
	{
		SHA1 sHA = new SHA1CryptoServiceProvider();
		return sHA.ComputeHash(data);
	}

	internal static byte[] ComputeSha1(MemoryStream stream)
	{
		SHA1 sHA = new SHA1CryptoServiceProvider();
		return sHA.ComputeHash(stream);
	}

	/// <summary>
	/// Formats each byte with a StringTable format string. Null input gives an empty string.
	/// SaveToCache, SaveCacheFile, LoadCachedFile and ReadCachedBytes all name files with this
	/// method, so changing its format breaks lookups of existing files.
	/// </summary>
	internal static string BytesToHexString(byte[] bytes)
	{
		string text = string.Empty;
		if (bytes != null)
		{
			byte[] array = bytes;
			foreach (byte b in array)
			{
				text += string.Format(StringTable.Get(-1219224656), b);
			}
		}
		return text;
	}

	/// <summary>
	/// Uses a different format string from BytesToHexString, so these outputs are not
	/// interchangeable as cache names.
	/// </summary>
	internal static string BytesToHexBuilder(byte[] bytes)
	{
		StringBuilder stringBuilder = new StringBuilder();
		if (bytes != null)
		{
			byte[] array = bytes;
			foreach (byte value in array)
			{
				stringBuilder.Append(string.Format(StringTable.Get(-1219202925), value));
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// The name argument is ignored.
	/// </summary>
	internal static byte[] LoadCachedFile(byte[] hash, string name)
	{
		return LoadCachedFile(hash);
	}

	/// <summary>
	/// Reads from the common-data folder plus a subfolder, the same place SaveCacheFile writes, not
	/// from cacheDirectory. Two particular file names are refused. A missing file or any error
	/// returns null.
	/// </summary>
	internal static byte[] LoadCachedFile(byte[] hash)
	{
		try
		{
			string text = GetCommonDataPath();
			text += StringTable.Get(-1219202938);
			string text2 = text + BytesToHexString(hash) + StringTable.Get(-1219224809);
			if (!File.Exists(text2))
			{
				return null;
			}
			string fileName = Path.GetFileName(text2);
			if (fileName == StringTable.Get(-1219224804) || fileName == StringTable.Get(-1219224832))
			{
				return null;
			}
			return File.ReadAllBytes(text2);
		}
		catch
		{
		}
		return null;
	}

	/// <summary>
	/// Decodes the image and re-encodes it as PNG only when it is wider than maxWidth; otherwise
	/// the original bytes are kept. Either way, hash becomes the SHA-1 of the returned bytes and
	/// the file is written to the common-data cache. Undecodable input returns data unchanged and
	/// leaves hash untouched.
	/// </summary>
	internal static byte[] ResizeImageBytes(byte[] data, int maxWidth, ref byte[] hash)
	{
		byte[] result = data;
		try
		{
			using MemoryStream memoryStream = new MemoryStream(data);
			using Image image = System.Drawing.Image.FromStream(memoryStream);
			if (image.Width > maxWidth)
			{
				using Image image2 = ResizeImage(image, maxWidth);
				using MemoryStream memoryStream2 = new MemoryStream();
				image2.Save(memoryStream2, System.Drawing.Imaging.ImageFormat.Png);
				result = memoryStream2.ToArray();
			}
			hash = ComputeSha1(result);
			SaveCacheFile(hash, result);
		}
		catch
		{
		}
		return result;
	}

	/// <summary>
	/// Overwrites unconditionally, unlike SaveToCache. Exceptions propagate to the caller.
	/// </summary>
	internal static void SaveCacheFile(byte[] hash, byte[] data)
	{
		string text = GetCommonDataPath();
		text += StringTable.Get(-1219202938);
		if (!Directory.Exists(text))
		{
			Directory.CreateDirectory(text);
		}
		string path = text + BytesToHexString(hash) + StringTable.Get(-1219224809);
		File.WriteAllBytes(path, data);
	}

	/// <summary>
	/// Reads through ReadCachedBytes, which uses cacheDirectory rather than the common-data folder.
	/// The MemoryStream is not disposed because an Image created from a stream needs that stream to
	/// stay open for the image's lifetime.
	/// </summary>
	internal static Image LoadImageFromBytes(byte[] hash)
	{
		if (hash == null)
		{
			return null;
		}
		byte[] array = ReadCachedBytes(hash);
		if (array != null)
		{
			try
			{
				MemoryStream stream = new MemoryStream(array);
				return System.Drawing.Image.FromStream(stream);
			}
			catch
			{
				return null;
			}
		}
		return null;
	}

	/// <summary>
	/// Builds the path with Path.Combine. A null hash, a missing file, one of two refused names, or
	/// any read error gives null.
	/// </summary>
	internal static byte[] ReadCachedBytes(byte[] hash)
	{
		if (hash == null)
		{
			return null;
		}
		try
		{
			string path = Path.Combine(cacheDirectory, BytesToHexString(hash) + StringTable.Get(-1219224809));
			if (!File.Exists(path))
			{
				return null;
			}
			string fileName = Path.GetFileName(path);
			if (fileName == StringTable.Get(-1219224804) || fileName == StringTable.Get(-1219224832))
			{
				return null;
			}
			return File.ReadAllBytes(path);
		}
		catch
		{
			return null;
		}
	}

	private static bool MemoryEquals(byte[] first, byte[] second)
	{
		return first.Length == second.Length && MemCompare(first, second, first.Length) == 0;
	}

	/// <summary>
	/// Returns false when either argument is null, including when both are null.
	/// </summary>
	internal static bool BytesEqual(byte[] first, byte[] second)
	{
		if (first == null || second == null)
		{
			return false;
		}
		return MemoryEquals(first, second);
	}

	/// <summary>
	/// Requires equal lengths, then skips the last ignoredTail bytes. For length 10 with
	/// ignoredTail 2, only indices 0 to 7 are compared. An ignoredTail at or above the length makes
	/// any two equal-length arrays match.
	/// </summary>
	internal static bool BytesEqual(byte[] first, byte[] second, int ignoredTail)
	{
		if (first == null || second == null)
		{
			return false;
		}
		if (first.Length != second.Length)
		{
			return false;
		}
		for (int i = 0; i < first.Length - ignoredTail; i++)
		{
			if (first[i] != second[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Strips any mix of trailing '\r' and '\n', so "a\r\n\n" becomes "a". Inner line breaks are
	/// kept.
	/// </summary>
	internal static string TrimTrailingNewlines(string text)
	{
		string result = text;
		while (true)
		{
			if (result.Length > 0 && (result[result.Length - 1] == '\n' || result[result.Length - 1] == '\r'))
			{
				result = result.Remove(result.Length - 1);
				continue;
			}
			break;
		}
		return result;
	}

	/// <summary>
	/// Scans for the three-byte prefix 00 00 01 and names the following unit by the low five bits
	/// of the next byte, which index the 32-entry name table. For example, 00 00 01 65 at offset 0
	/// gives type 0x65 &amp; 0x1F = 5 with printed position 1, which is i + 1. A four-byte 00 00 00
	/// 01 prefix is found through its last three bytes.
	/// </summary>
	public static void DumpNalUnits(byte[] data)
	{
		string[] array = new string[32]
		{
			StringTable.Get(-1219202852), StringTable.Get(-1219202819), StringTable.Get(-1219201267), StringTable.Get(-1219201199), StringTable.Get(-1219201179), StringTable.Get(-1219201143), StringTable.Get(-1219201060), StringTable.Get(-1219201506), StringTable.Get(-1219201500), StringTable.Get(-1219201461),
			StringTable.Get(-1219201390), StringTable.Get(-1219201346), StringTable.Get(-1219201316), StringTable.Get(-1219201284), StringTable.Get(-1219201737), StringTable.Get(-1219201709), StringTable.Get(-1219201695), StringTable.Get(-1219201660), StringTable.Get(-1219201625), StringTable.Get(-1219201574),
			StringTable.Get(-1219201993), StringTable.Get(-1219201955), StringTable.Get(-1219201895), StringTable.Get(-1219201860), StringTable.Get(-1219201825), StringTable.Get(-1219200235), StringTable.Get(-1219200213), StringTable.Get(-1219200158), StringTable.Get(-1219200071), StringTable.Get(-1219200051),
			StringTable.Get(-1219200495), StringTable.Get(-1219200463)
		};
		Console.WriteLine(StringTable.Get(-1219200431));
		string text = StringTable.Get(-1219200398) + data.Length;
		Console.WriteLine(text);
		for (int i = 0; i < data.Length; i++)
		{
			if (i + 3 < data.Length && data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
			{
				uint num = data[i + 3] & 0x1Fu;
				string text2 = StringTable.Get(-1219200402);
				string text3 = array[num];
				string text4 = StringTable.Get(-1219200379);
				int num2 = i + 1;
				Console.WriteLine(text2 + text3 + text4 + num2);
			}
		}
		Console.WriteLine(StringTable.Get(-1219231171));
	}

	/// <summary>
	/// Parses space-separated hex tokens. The first token that fails stops parsing, and the bytes
	/// parsed so far are returned: "0A 1F zz 02" gives {0x0A, 0x1F}. Tokens above 255 are truncated
	/// by the cast, so "1FF" gives 0xFF. Surrogate-range values also stop parsing, because
	/// ConvertFromUtf32 throws for them.
	/// </summary>
	internal static byte[] ParseHexBytes(string text)
	{
		string[] array = text.Split(new char[1] { ' ' });
		List<byte> list = new List<byte>();
		try
		{
			string[] array2 = array;
			foreach (string value in array2)
			{
				int num = Convert.ToInt32(value, 16);
				char.ConvertFromUtf32(num);
				list.Add((byte)num);
			}
		}
		catch
		{
		}
		return list.ToArray();
	}

	/// <summary>
	/// Null becomes empty. Tabs become spaces before the collapsing loop runs. U+0002 becomes a
	/// space only after that loop, so spaces it creates are not merged.
	/// </summary>
	internal static string NormalizeWhitespace(string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		text = text.Replace('\t', ' ');
		while (text.Contains(StringTable.Get(-1219200375)))
		{
			text = text.Replace(StringTable.Get(-1219200375), StringTable.Get(-1219231353));
		}
		text = text.Replace('\u0002', ' ');
		text = text.Trim();
		return text;
	}

	/// <summary>
	/// Checks for Windows NT version 6.2 or later.
	/// </summary>
	internal static bool IsWindows8OrLater()
	{
		OperatingSystem oSVersion = Environment.OSVersion;
		return oSVersion.Platform == PlatformID.Win32NT && (oSVersion.Version.Major > 6 || (oSVersion.Version.Major == 6 && oSVersion.Version.Minor >= 2));
	}

	/// <summary>
	/// Reads the whole file as ASCII, so bytes above 127 become '?'. Returns false when the first
	/// marker is absent or the read fails. Otherwise returns true and reports the second marker
	/// through hasMarker.
	/// </summary>
	internal static bool TryCheckFileContent(string path, out bool hasMarker)
	{
		hasMarker = false;
		try
		{
			byte[] array = File.ReadAllBytes(path);
			string @string = Encoding.ASCII.GetString(array);
			if (!@string.Contains(StringTable.Get(-1219200336)))
			{
				return false;
			}
			if (@string.Contains(StringTable.Get(-1219200319)))
			{
				hasMarker = true;
			}
			return true;
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Caps the width at 3840 and always redraws through ResizeImage, even at the same width. The
	/// output is 32bpp ARGB at four bytes per pixel (B, G, R, A in memory), so 1920×1080 gives
	/// 8,294,400 bytes. At that format the stride is width * 4, so the copy fills the array
	/// exactly. If the resize fails, the method returns null with width and height left at 0.
	/// </summary>
	internal static byte[] BitmapToPixelBytes(Bitmap source, out int width, out int height)
	{
		width = 0;
		height = 0;
		Bitmap bitmap;
		try
		{
			int num = source.Width;
			if (num > 3840)
			{
				num = 3840;
			}
			bitmap = (Bitmap)ResizeImage(source, num);
		}
		catch
		{
			return null;
		}
		byte[] array = new byte[bitmap.Width * bitmap.Height * 4];
		width = bitmap.Width;
		height = bitmap.Height;
		System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		int num2 = bitmapData.Stride * bitmapData.Height;
		Marshal.Copy(bitmapData.Scan0, array, 0, num2);
		bitmap.UnlockBits(bitmapData);
		source.Dispose();
		bitmap.Dispose();
		return array;
	}

	/// <summary>
	/// Launches a looked-up executable name appended to the registry install path, with no window.
	/// An empty install path leaves only the relative name. Start failures propagate.
	/// </summary>
	internal static void RunHiddenProcess(string argument)
	{
		ProcessStartInfo startInfo = new ProcessStartInfo
		{
			WindowStyle = ProcessWindowStyle.Hidden,
			CreateNoWindow = true,
			FileName = GetRegistryInstallPath() + StringTable.Get(-1219200753),
			Arguments = string.Format(StringTable.Get(-1219200709), argument)
		};
		Process.Start(startInfo);
	}

	/// <summary>
	/// Loops because Socket.Send may accept fewer bytes than requested; each return value advances
	/// the offset until the whole array is sent. Socket errors propagate.
	/// </summary>
	internal static void SendAll(Socket socket, byte[] data)
	{
		for (int i = 0; i < data.Length; i += socket.Send(data, i, data.Length - i, SocketFlags.None))
		{
		}
	}

	/// <summary>
	/// Sends only the first length bytes of data.
	/// </summary>
	internal static void SendAll(Socket socket, byte[] data, int length)
	{
		for (int i = 0; i < length; i += socket.Send(data, i, length - i, SocketFlags.None))
		{
		}
	}

	/// <summary>
	/// Sends without waiting; EndSendCallback completes the operation. A partial send is not
	/// retried.
	/// </summary>
	internal static void SendAsync(Socket socket, byte[] data, int length)
	{
		socket.BeginSend(data, 0, length, SocketFlags.None, EndSendCallback, socket);
	}

	/// <summary>
	/// Each call starts another sender thread, and all of them drain the same udpQueue.
	/// </summary>
	internal static void StartUdpThread()
	{
		udpThread = new Thread(RunUdpSender);
		udpThread.IsBackground = true;
		udpThread.Priority = ThreadPriority.BelowNormal;
		udpThread.Start();
	}

	/// <summary>
	/// Formats the message and adds the time prefix, but the result is not passed to either queue.
	/// </summary>
	internal static void LogFormatted(string format, int value)
	{
		FormatLogLine(string.Format(format, value));
	}

	/// <summary>
	/// The line goes to the UDP queue only, never to the file log. Format arguments 0 to 5 are
	/// minute, second, millisecond, message, hour and short date.
	/// </summary>
	internal static void LogMessage(string message)
	{
		DateTime dateTime = DateTime.Now;
		string line = string.Format(StringTable.Get(-1219200721), dateTime.Minute, dateTime.Second, dateTime.Millisecond, message, dateTime.Hour, dateTime.ToShortDateString());
		line = FormatLogLine(line);
		QueueUdpMessage(line);
	}

	/// <summary>
	/// Sends the line to both pipelines and drops its last character only for the file queue. On
	/// the first EnqueueLogText call this method runs nested inside it, and the recursion ends
	/// there because logThread is already set.
	/// </summary>
	public void LogInstanceMessage(string message)
	{
		DateTime dateTime = DateTime.Now;
		string line = string.Format(StringTable.Get(-1219200721), dateTime.Minute, dateTime.Second, dateTime.Millisecond, message, dateTime.Hour, dateTime.ToShortDateString());
		line = FormatLogLine(line);
		QueueUdpMessage(line);
		line = line.Remove(line.Length - 1);
		EnqueueLogText(line);
	}

	/// <summary>
	/// Trims to 100 entries before adding, so at most 101 remain, with the oldest dropped first.
	/// Messages collect even if no sender thread was started.
	/// </summary>
	internal static void QueueUdpMessage(string message)
	{
		lock (udpQueue)
		{
			while (udpQueue.Count > 100)
			{
				udpQueue.RemoveAt(0);
			}
			udpQueue.Add(message);
		}
	}

	internal static string FormatLogLine(string message)
	{
		DateTime dateTime = DateTime.Now;
		return string.Format(StringTable.Get(-1219200654), dateTime.Second, dateTime.Millisecond, message);
	}

	/// <summary>
	/// The inner loop polls every 200 ms, snapshots the queue under the lock, and sends each
	/// message as one UTF-8 datagram to port 30000. Any error disposes the socket, and after a
	/// one-second pause the outer loop creates a new one. Connect on a UDP socket only fixes the
	/// default destination. Messages still queued when ForceClosing is set are not sent.
	/// </summary>
	private static void RunUdpSender()
	{
		EventWaitHandle eventWaitHandle = new EventWaitHandle(initialState: false, EventResetMode.AutoReset);
		while (true)
		{
			try
			{
				if (GlobalObjects.ForceClosing)
				{
					break;
				}
				Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				try
				{
					IPAddress address = IPAddress.Parse(StringTable.Get(-1219200648));
					IPEndPoint remoteEP = new IPEndPoint(address, 30000);
					socket.Connect(remoteEP);
					socket.SendBufferSize = 512000;
					while (true)
					{
						if (GlobalObjects.ForceClosing)
						{
							break;
						}
						eventWaitHandle.WaitOne(200);
						List<string> list = null;
						lock (udpQueue)
						{
							if (udpQueue.Count > 0)
							{
								list = new List<string>();
								foreach (string item in udpQueue)
								{
									list.Add(item);
								}
								udpQueue.Clear();
							}
						}
						if (list != null)
						{
							foreach (string item2 in list)
							{
								byte[] buffer = Encoding.UTF8.GetBytes(item2);
								socket.Send(buffer, 0, buffer.Length, SocketFlags.None);
							}
						}
					}
				}
				finally
				{
					socket.Dispose();
				}
			}
			catch
			{
			}
			eventWaitHandle.WaitOne(1000);
		}
		eventWaitHandle.Dispose();
	}

	/// <summary>
	/// Completes a BeginSend from SendAsync. EndSend is skipped for a disconnected socket, and
	/// errors are ignored.
	/// </summary>
	internal static void EndSendCallback(IAsyncResult ar)
	{
		try
		{
			Socket socket = (Socket)ar.AsyncState;
			if (socket.Connected)
			{
				socket.EndSend(ar);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Tries five subkeys under one root in order and returns the default value of the first one
	/// found. Registry.GetValue returns null for a missing key and the supplied default for a
	/// missing value, so both cases move on to the next subkey. Returns empty when none match.
	/// </summary>
	internal static string GetRegistryInstallPath()
	{
		string text = "";
		string subKey = StringTable.Get(-1219200664);
		string name = StringTable.Get(-1219200605) + subKey;
		text = (string)Registry.GetValue(name, string.Empty, StringTable.Get(-1219200550));
		if (text != null && text != StringTable.Get(-1219200550))
		{
			return text;
		}
		subKey = StringTable.Get(-1219200562);
		name = StringTable.Get(-1219200605) + subKey;
		text = (string)Registry.GetValue(name, string.Empty, StringTable.Get(-1219200550));
		if (text != null && text != StringTable.Get(-1219200550))
		{
			return text;
		}
		subKey = StringTable.Get(-1219200999);
		name = StringTable.Get(-1219200605) + subKey;
		text = (string)Registry.GetValue(name, string.Empty, StringTable.Get(-1219200550));
		if (text != null && text != StringTable.Get(-1219200550))
		{
			return text;
		}
		subKey = StringTable.Get(-1219200940);
		name = StringTable.Get(-1219200605) + subKey;
		text = (string)Registry.GetValue(name, string.Empty, StringTable.Get(-1219200550));
		if (text != null && text != StringTable.Get(-1219200550))
		{
			return text;
		}
		subKey = StringTable.Get(-1219200913);
		name = StringTable.Get(-1219200605) + subKey;
		text = (string)Registry.GetValue(name, string.Empty, StringTable.Get(-1219200550));
		if (text != null && text != StringTable.Get(-1219200550))
		{
			return text;
		}
		return string.Empty;
	}

	/// <summary>
	/// CreateSubKey opens the key or creates it, and an exception there is not caught. Only the
	/// SetValue call is guarded.
	/// </summary>
	internal static void SaveRegistryValue(string value)
	{
		RegistryKey registryKey = null;
		registryKey = Registry.CurrentUser.CreateSubKey(StringTable.Get(-1219200837));
		if (registryKey != null)
		{
			try
			{
				registryKey.SetValue(StringTable.Get(-1219200803), value);
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Both blocks do the same CurrentUser read, and the second runs only when the first gave
	/// nothing. A non-string value fails the cast inside the try. The result can be null when the
	/// value is absent.
	/// </summary>
	internal static string ReadRegistryValue()
	{
		string text = string.Empty;
		if (text == null || text == string.Empty)
		{
			try
			{
				RegistryKey registryKey = null;
				registryKey = Registry.CurrentUser.CreateSubKey(StringTable.Get(-1219200837));
				if (registryKey != null)
				{
					text = (string)registryKey.GetValue(StringTable.Get(-1219200803));
				}
			}
			catch
			{
			}
		}
		if (text == null || text == string.Empty)
		{
			try
			{
				text = (string)Registry.CurrentUser.CreateSubKey(StringTable.Get(-1219200837)).GetValue(StringTable.Get(-1219200803));
			}
			catch
			{
			}
		}
		return text;
	}

	/// <summary>
	/// Lookup order is LocalMachine, then CurrentUser, then defaultValue. A non-empty default is
	/// written back to LocalMachine only. That write usually needs elevation, and its failure is
	/// ignored.
	/// </summary>
	internal static string ResolveMachineSetting(string defaultValue)
	{
		string text = string.Empty;
		if (text == null || text == string.Empty)
		{
			try
			{
				// OpenSubKey returns null for a missing key, and the resulting exception sends
				// control to the CurrentUser lookup.
				RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(StringTable.Get(-1219200822));
				text = (string)registryKey.GetValue(StringTable.Get(-1219200794));
			}
			catch
			{
			}
		}
		if (text != null && text != string.Empty)
		{
			return text;
		}
		if (text == null || text == string.Empty)
		{
			try
			{
				// CreateSubKey creates the CurrentUser key as a side effect when it does not
				// exist.
				RegistryKey registryKey2 = Registry.CurrentUser.CreateSubKey(StringTable.Get(-1219200822));
				text = (string)registryKey2.GetValue(StringTable.Get(-1219200794));
			}
			catch
			{
			}
		}
		if (text != null && text != string.Empty)
		{
			return text;
		}
		try
		{
			// A null or empty default is returned unchanged and nothing is written.
			text = defaultValue;
			if (text != null && text != string.Empty)
			{
				RegistryKey registryKey3 = Registry.LocalMachine.CreateSubKey(StringTable.Get(-1219200822));
				registryKey3.SetValue(StringTable.Get(-1219200794), text);
			}
		}
		catch
		{
		}
		return text;
	}

	/// <summary>
	/// Same lookup order and write-back as ResolveMachineSetting, but for a different value name.
	/// </summary>
	internal static string ResolveMachineSettingB(string defaultValue)
	{
		string text = string.Empty;
		if (text == null || text == string.Empty)
		{
			try
			{
				RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(StringTable.Get(-1219200822));
				text = (string)registryKey.GetValue(StringTable.Get(-1219199211));
			}
			catch
			{
			}
		}
		if (text != null && text != string.Empty)
		{
			return text;
		}
		if (text == null || text == string.Empty)
		{
			try
			{
				RegistryKey registryKey2 = Registry.CurrentUser.CreateSubKey(StringTable.Get(-1219200822));
				text = (string)registryKey2.GetValue(StringTable.Get(-1219199211));
			}
			catch
			{
			}
		}
		if (text != null && text != string.Empty)
		{
			return text;
		}
		try
		{
			text = defaultValue;
			if (text != null && text != string.Empty)
			{
				RegistryKey registryKey3 = Registry.LocalMachine.CreateSubKey(StringTable.Get(-1219200822));
				registryKey3.SetValue(StringTable.Get(-1219199211), text);
			}
		}
		catch
		{
		}
		return text;
	}

	/// <summary>
	/// Returns the LocalMachine value if it is set, otherwise the CurrentUser value. The third
	/// block repeats the CurrentUser read. The result can be null or empty, and nothing is written.
	/// </summary>
	internal static string ResolveUserSetting(string defaultValue)
	{
		string text = string.Empty;
		if (text == null || text == string.Empty)
		{
			try
			{
				RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(StringTable.Get(-1219200822));
				text = (string)registryKey.GetValue(StringTable.Get(-1219199232));
			}
			catch
			{
			}
		}
		if (text != null && text != string.Empty)
		{
			return text;
		}
		try
		{
			RegistryKey registryKey2 = Registry.CurrentUser.CreateSubKey(StringTable.Get(-1219200822));
			text = (string)registryKey2.GetValue(StringTable.Get(-1219199232));
		}
		catch
		{
		}
		if (text != null && text != string.Empty)
		{
			return text;
		}
		try
		{
			RegistryKey registryKey3 = Registry.CurrentUser.CreateSubKey(StringTable.Get(-1219200822));
			text = (string)registryKey3.GetValue(StringTable.Get(-1219199232));
		}
		catch
		{
		}
		return text;
	}

	/// <summary>
	/// Clones by reflection, recursing into arrays and all instance fields. Strings and value types
	/// are returned as is. Classes need a parameterless constructor. Fields whose source value is
	/// null keep whatever that constructor set. GetFields does not return private fields declared
	/// on base classes. Object graphs with cycles recurse without end.
	/// </summary>
	public static object DeepCloneObject(object source)
	{
		if (source == null)
		{
			return null;
		}
		Type type = source.GetType();
		if (type.IsValueType || type == typeof(string))
		{
			return source;
		}
		if (type.IsArray)
		{
			// The element type is found by stripping a suffix from the array's FullName and
			// calling Type.GetType, which resolves names that are not assembly-qualified only from
			// the calling assembly and the core library.
			Type elementType = Type.GetType(type.FullName.Replace(StringTable.Get(-1219199175), string.Empty));
			Array sourceArray = source as Array;
			Array array = Array.CreateInstance(elementType, sourceArray.Length);
			for (int i = 0; i < sourceArray.Length; i++)
			{
				array.SetValue(DeepCloneObject(sourceArray.GetValue(i)), i);
			}
			return Convert.ChangeType(array, source.GetType());
		}
		if (type.IsClass)
		{
			object obj = Activator.CreateInstance(source.GetType());
			FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			FieldInfo[] array2 = fields;
			foreach (FieldInfo fieldInfo in array2)
			{
				object value = fieldInfo.GetValue(source);
				if (value != null)
				{
					fieldInfo.SetValue(obj, DeepCloneObject(value));
				}
			}
			return obj;
		}
		throw new ArgumentException(StringTable.Get(-1219199200));
	}

	/// <summary>
	/// Writes per-user association keys under CurrentUser, then notifies the shell. If any registry
	/// step throws, for instance because the first OpenSubKey returns null, the remaining steps and
	/// the notification are skipped silently.
	/// </summary>
	public static void RegisterShellExtension(string extension, string executablePath, string programId)
	{
		try
		{
			using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(StringTable.Get(-1219199139), writable: true))
			{
				using RegistryKey registryKey2 = registryKey.CreateSubKey(StringTable.Get(-1219229700) + extension);
				using RegistryKey registryKey3 = registryKey.CreateSubKey(extension + StringTable.Get(-1219199115));
				using RegistryKey registryKey4 = registryKey3.CreateSubKey(StringTable.Get(-1219199132)).CreateSubKey(StringTable.Get(-1219199128)).CreateSubKey(StringTable.Get(-1219199075));
				using RegistryKey registryKey5 = Registry.CurrentUser.OpenSubKey(StringTable.Get(-1219199089), writable: true);
				using (RegistryKey registryKey6 = registryKey.CreateSubKey(StringTable.Get(-1219223825)))
				using (RegistryKey registryKey7 = registryKey6.CreateSubKey(programId))
				using (RegistryKey registryKey8 = registryKey7.CreateSubKey(StringTable.Get(-1219199132)).CreateSubKey(StringTable.Get(-1219199128)).CreateSubKey(StringTable.Get(-1219199075)))
				using (RegistryKey registryKey9 = Registry.CurrentUser.CreateSubKey(StringTable.Get(-1219198991) + extension))
				using (RegistryKey registryKey10 = registryKey9.OpenSubKey(StringTable.Get(-1219199427)))
				{
					registryKey2.SetValue(string.Empty, extension + StringTable.Get(-1219199115), RegistryValueKind.String);
					registryKey.SetValue(string.Empty, extension + StringTable.Get(-1219199115), RegistryValueKind.String);
					registryKey.CreateSubKey(extension + StringTable.Get(-1219199115));
					registryKey4.SetValue(string.Empty, StringTable.Get(-1219217607) + executablePath + StringTable.Get(-1219217631));
					registryKey5.SetValue(extension + StringTable.Get(-1219199444) + extension, 0);
					registryKey5.SetValue(StringTable.Get(-1219199399) + programId + StringTable.Get(-1219199371) + extension, 0);
					registryKey8.SetValue(string.Empty, StringTable.Get(-1219217607) + executablePath + StringTable.Get(-1219217631));
					registryKey9.CreateSubKey(StringTable.Get(-1219199364)).SetValue(StringTable.Get(-1219199383), programId);
					registryKey9.CreateSubKey(StringTable.Get(-1219199343)).SetValue(extension + StringTable.Get(-1219199115), StringTable.Get(-1219218013));
					// Deletes an existing subkey before recreating it, so its old values do not
					// survive next to the new one.
					if (registryKey10 != null)
					{
						registryKey9.DeleteSubKey(StringTable.Get(-1219199427));
					}
					registryKey9.CreateSubKey(StringTable.Get(-1219199427)).SetValue(StringTable.Get(-1219199349), StringTable.Get(-1219199399) + programId);
				}
			}
			SHChangeNotify(134217728u, 0u, IntPtr.Zero, IntPtr.Zero);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Every change raises PropertyChanged with the same looked-up property name, whichever
	/// property changed. ToString returns the name so list controls display it.
	/// </summary>
	public sealed class BindableEntry : INotifyPropertyChanged
	{
		private object anythingValue;

		private string nameValue = string.Empty;

		public event PropertyChangedEventHandler PropertyChanged;

		public BindableEntry(string name, object anything)
		{
			this.anything = anything;
			nameValue = name;
		}

		public override string ToString()
		{
			return nameValue;
		}

		public string Name
		{
			get
			{
				return nameValue;
			}
			set
			{
				nameValue = value;
				OnPropertyChanged();
			}
		}

		public object anything
		{
			get
			{
				return anythingValue;
			}
			set
			{
				anythingValue = value;
				OnPropertyChanged();
			}
		}

		private void OnPropertyChanged()
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.Get(-1219202050)));
		}
	}

	/// <summary>
	/// ToString returns Label, so list controls display the label and callers read Value.
	/// </summary>
	public sealed class LabeledValue<T>
	{
		public string Label;

		public T Value;

		public LabeledValue(string label, T value)
		{
			Label = label;
			Value = value;
		}

		public override string ToString()
		{
			return Label;
		}
	}

	/// <summary>
	/// Text and Data are cleared after an entry is written or dropped, so the queue does not keep
	/// its payload alive.
	/// </summary>
	private sealed class LogEntry
	{
		internal string Text = null;

		internal byte[] Data = null;

		internal LogEntry(string text, byte[] data)
		{
			Text = text;
			Data = data;
		}
	}
}
