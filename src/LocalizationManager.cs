/*
 * Loads localized strings for one language code and resolves text keys through them. ReInit picks
 * a code, swaps in an empty MessageTemplatesStorage and loads an XML resource. Its ready or error
 * callback fills that storage through ParseXML, or leaves it empty, then sets Ready and raises
 * OnLocalizationReady. A second loader inflates a zlib binary blob and parses it on a thread-pool
 * worker into the same storage. Translate turns a key into a hash via LocalizationKeysDictionary
 * and reads the template from the storage; small helpers format timers and key names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using Jalvivio.Common.Utils.Zlib;
using UnityEngine;


/// <summary>
/// Pairs an enum member name with its integer value so languages can be listed and matched by code.
/// </summary>
internal class CodePage
{
	public string Name;
	public int Code;

	public CodePage(string name, int code)
	{
		Name = name;
		Code = code;
	}
}

internal class LocalizationManager : IGameManager {
	private IResource resource;

	private RawDataResource _locRes;
	private MessageTemplatesStorage _mts;
	private ILogger logger;
	private AppConfig config;
	private ResourceManager resourceManager;
	private PathBuilder pathBuilder;

	public delegate void LocalizationReadyHandler();

	public event LocalizationReadyHandler OnLocalizationReady;

	/// <summary>
	/// Stays -1 until ReInit runs for the first time.
	/// </summary>
	private int _currentLanguageCode = -1;
	/// <summary>
	/// Cache filled lazily by GetAllLanguages.
	/// </summary>
	private List<CodePage> codes = new List<CodePage>();

	public LocalizationManager(ILogger logger, PathBuilder pathBuilder, ResourceManager resourceManager, AppConfig config): base(logger)
	{
		this.logger = logger;
		this.config = config;
		this.resourceManager = resourceManager;
		this.pathBuilder = pathBuilder;
		_mts = new MessageTemplatesStorage();
		Ready = false;
	}

	#region singleton functions

	private static LocalizationManager instance = null;

	public static LocalizationManager Instance
	{
		get { return instance; }
	}

	public static void SetInstance(LocalizationManager theInstance)
	{
		instance = theInstance;
	}

	#endregion

	/// <summary>
	/// Storage and Ready are reset before the load, so Translate reads the new empty storage while
	/// loading. Handlers are detached from the previous resource first, so a late callback from it
	/// cannot fill the new storage.
	/// </summary>
	public void ReInit(int code)
	{
		ILogger.Instance.Send("Localization ReInit: code = " + code);
		var url = pathBuilder.GetLocalizationSetUrl(code);
		_currentLanguageCode = code;
		_mts = new MessageTemplatesStorage();
		Ready = false;
		if (resource != null) {
			resource.OnReady -= onLoadXMLLocalizationComplete;
			resource.OnError -= onLoadXMLLocalizationError;
		}
		resource = resourceManager.GetStreamXml(url);
		resource.OnReady += onLoadXMLLocalizationComplete;
		resource.OnError += onLoadXMLLocalizationError;
		resource.Load();
	}

	#region GameManager

	public override void Start()
	{
		base.Start();
	}

	#endregion

	public int currentLanguageCode {
		get {
			return _currentLanguageCode;
		}
	}

	public bool Ready
	{
		get;
		private set;
	}

	public MessageTemplatesStorage MessageTemplatesStorage
	{
		get
		{
			return _mts;
		}
	}

	/// <summary>
	/// The list is built only while the cache is empty. With a null config nothing is added, so the
	/// list stays empty and the enum is scanned again on every call.
	/// </summary>
	public List<CodePage> GetAllLanguages()
	{
		if (codes.Count == 0)
		{
			var array = Enum.GetValues(typeof (Codepages));
			foreach (var shortName in array)
			{
				if (config != null && !config.ExcludedLanguages.Contains((int)shortName))
				{
					codes.Add(new CodePage(Enum.GetName(typeof(Codepages), shortName), (int) shortName));
				}
			}
		}
		return codes;
	}

	/// <summary>
	/// Linear scan over the cached language list.
	/// </summary>
	public bool HasCode(int code)
	{
		List<CodePage> langs = GetAllLanguages();
		for (var i = 0; i < langs.Count; i++)
		{
			if (langs[i].Code == code)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Null or empty keys give an empty string. Keys are lowercased before lookup. Unknown keys
	/// come back wrapped, e.g. "play" gives "!_play_!", so missing entries stay visible on screen.
	/// </summary>
	public string Translate(string key) {
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}

		uint hash;
		if (LocalizationKeysDictionary.Localization.TryGetValue(key.ToLower(), out hash))
		{
			return MessageTemplatesStorage.getClientMsg(hash);
		}

		return "!_" + key + "_!";
	}

	/// <summary>
	/// Reads the children of the document's last node. Each child needs a name attribute and a text
	/// node as its first child, otherwise it is skipped. Literal backslash-n sequences become real
	/// newlines. completeAddTemplates runs once after all adds, before Ready is set and listeners
	/// are notified.
	/// </summary>
	private void ParseXML(XmlDocument xml) {
		var r = xml.LastChild;
		foreach (XmlNode node in r.ChildNodes) {
			var listOfStringHash = new List<string> ();
			if (node.Attributes != null && node.Attributes["name"] != null) {
				listOfStringHash.Add(node.Attributes["name"].InnerText);
			}
			var text = string.Empty;
			if (node.FirstChild != null && node.FirstChild.NodeType == XmlNodeType.Text) {
				text = node.InnerText;
				text = text.Replace ("\\n", "\n");
			}
			if (listOfStringHash.Count > 0 && !string.IsNullOrEmpty (text)) {
				MessageTemplatesStorage.addTemplate (listOfStringHash, text);
			}
		}
		MessageTemplatesStorage.completeAddTemplates();
		Ready = true;
		if (OnLocalizationReady != null) {
			OnLocalizationReady();
		}
	}

	/// <summary>
	/// A resource with no Xml still sets Ready and raises the event, so code waiting on it is
	/// released.
	/// </summary>
	private void onLoadXMLLocalizationComplete(System.Object sender, System.EventArgs e) {
		var resource = sender as IResource;
		if (resource == null) {
			return;
		}
		resource.OnReady -= onLoadXMLLocalizationComplete;
		resource.OnError -= onLoadXMLLocalizationError;
		if (resource.Xml != null) {
			ParseXML(resource.Xml);
		} else {
			Ready = true;
			if (OnLocalizationReady != null) {
				OnLocalizationReady();
			}
		}
	}

	/// <summary>
	/// A failed load still sets Ready and raises the event, so listeners go on with an empty
	/// storage.
	/// </summary>
	private void onLoadXMLLocalizationError(System.Object sender, System.EventArgs e)
	{
		var resource = sender as IResource;
		if (resource == null) {
			return;
		}
		resource.OnReady -= onLoadXMLLocalizationComplete;
		resource.OnError -= onLoadXMLLocalizationError;
		if (this.logger != null) {
			logger.Send ("Localization load failed", ErrorLevel.error);
		}
		Ready = true;
		if (OnLocalizationReady != null) {
			OnLocalizationReady();
		}
	}

	/// <summary>
	/// Hands the raw bytes to a thread-pool worker as its state object; an empty payload queues
	/// nothing.
	/// </summary>
	private void onLoadLocalizationComplete(System.Object sender, System.EventArgs e)
	{
		var resource = sender as IResource;
		if (resource == null)
		{
			return;
		}
		if (logger != null)
		{
			logger.Send("Localization " + currentLanguageCode.ToString () + " loaded");
		}
		resource.OnReady -= onLoadLocalizationComplete;
		resource.OnError -= onLoadLocalizationError;
		var loc = resource.Bytes;
		if (loc.Length > 0)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(threadParseLocalizationFile), loc);
		}
	}

	private void onLoadLocalizationError(System.Object sender, System.EventArgs e)
	{
		var resource = sender as IResource;
		if (resource == null)
		{
			return;
		}
		resource.OnReady -= onLoadLocalizationComplete;
		resource.OnError -= onLoadLocalizationError;
		if (logger != null)
		{
			logger.Send("Localization load failed", ErrorLevel.error);
		}
		Ready = true;
	}

	/// <summary>
	/// Inflates the whole array one byte at a time. The output buffer starts at twice the input
	/// length and grows as needed. It is rewound so the reader starts at offset 0.
	/// </summary>
	private MemoryStream getAsStreamZlib(byte[] zipBytes)
	{
		var start = 0;
		var end = zipBytes.Length;
		var zipStream = new ZInputStream(new MemoryStream(zipBytes, start, end));
		var outStream = new MemoryStream(end * 2);

		var data = 0;
		var EOF = -1;
		while (EOF != (data = zipStream.Read()))
		{
			outStream.WriteByte((byte)data);
		}
		outStream.Seek(0, SeekOrigin.Begin);
		return outStream;
	}

	/// <summary>
	/// Layout: int32 version, int32 entry count, then for each entry a uint32 key hash, an int32
	/// variant count, that many uint32 variant hashes, an int32 byte length and that many UTF-8
	/// bytes. Hashes are stored as decimal strings. Text containing {*} is stored as its split
	/// parts, e.g. "Hi {*}!" gives "Hi " and "!".
	/// </summary>
	private void threadParseLocalizationFile(object state)
	{
		var loc = state as byte[];
		var stream = getAsStreamZlib(loc);
		using (var binaryReader = new BinaryReader(stream))
		{
			//номер версии
			var versionVariant = binaryReader.ReadInt32();
			var localizationCount = binaryReader.ReadInt32();
			for (var j = 0; j < localizationCount; ++j)
			{
				var localizationDisk = binaryReader.ReadUInt32().ToString();
				var listOfStringHash = new List<string> {localizationDisk};
				var variantsCount = binaryReader.ReadInt32();
				for (var i = 0; i < variantsCount; ++i)
				{
					var uniqVariantString = binaryReader.ReadUInt32().ToString();
					listOfStringHash.Add(uniqVariantString);
				}

				var strLength = binaryReader.ReadInt32();
				var theString = Encoding.UTF8.GetString(binaryReader.ReadBytes(strLength));

				if (theString.IndexOf("{*}") != -1)
				{
					MessageTemplatesStorage.addTemplate(listOfStringHash, theString.Split(new[] { "{*}" }, StringSplitOptions.None));
				}
				else
				{
					MessageTemplatesStorage.addTemplate(listOfStringHash, theString);
				}
			}
			MessageTemplatesStorage.completeAddTemplates();
		}
		Ready = true;
		if (logger != null)
		{
			logger.Send("Localization parse complete");
		}
	}

	/// <summary>
	/// Example: 125 gives mins 2 and seconds 5, so "02:05". Minutes are not capped at 59, e.g. 6000
	/// gives "100:00".
	/// </summary>
	public string GetTimeStringFormat(int timerValueSec)
	{
		var mins = 0;
		if (timerValueSec >= 60)
		{
			mins = timerValueSec/60;
		}
		var seconds = timerValueSec - mins*60;
		var strings = string.Empty;
		if (mins < 10)
		{
			strings = "0" + mins + ":";
		}
		else
		{
			strings = mins + ":";
		}
		if (seconds < 10)
		{
			strings = strings + "0" + seconds;
		}
		else
		{
			strings = strings + seconds;
		}
		return strings;
	}

	/// <summary>
	/// In Unity's KeyCode, 48 to 57 are the top-row digit keys Alpha0 to Alpha9, so 53 yields "5".
	/// The two mouse buttons use translated captions, and any other key falls back to its enum
	/// name.
	/// </summary>
	public string GetKeyCodeRepresentation(KeyCode code)
	{
		var result = string.Empty;
		var intCode = (int) code;
		if (intCode >= 48 && intCode <= 57)
		{
			result = (intCode - 48).ToString();
		}
		else if (code == KeyCode.Mouse0)
		{
			result = Translate("lmb_caption");
		}
		else if (code == KeyCode.Mouse1)
		{
			result = Translate("rmb_caption");
		}
		else result = code.ToString();

		return result;
	}
}
