/*
 * Applies extra settings to a setting file that may be plain JSON, a package or an encrypted
 * package. ApplyExtraInformation first calls SettingFile.Initialize, which copies or extracts the
 * file into a cache folder and locates its JSON. It then builds one edit per target key, which
 * EditJson applies to the JSON text. The edited text is written back through Json, and
 * RetrieveResult copies or repackages the result into the cache root. Json and RetrieveResult
 * depend on Initialize having run first.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace DeployLib
{
	public class SettingFileEditor
	{

		public enum EditType
		{
			AddOrReplace,
			Remove,
		}

		public class EditValue
		{
			public EditType Kind { get; set; }
			public object Value { get; set; }

			public EditValue(EditType type, object value)
			{
				Kind = type;
				Value = value;
			}
		}

		/// <summary>
		/// Throws ArgumentNullException for a null extra profile and InvalidOperationException when
		/// Initialize finds no JSON file.
		/// </summary>
		public async static Task<FileInfo> ApplyExtraInformation(FileInfo settingFile, ExtraSettingProfile extra, string password = null)
		{
			if (extra == null)
			{
				throw new ArgumentNullException();
			}

			var setting = new SettingFile();
			if (await setting.Initialize(settingFile, password).ConfigureAwait(false))
			{
				var jsonString = setting.Json;
				var settings = new Dictionary<string, EditValue>();
				foreach (var path in ExtraSettingProfile.TargetKeys)
				{
					var extValue = extra.GetExtraValue(path);
					// A null extra value means the key is removed rather than written as null.
					EditValue value = new EditValue((extValue != null) ? EditType.AddOrReplace : EditType.Remove, extValue);
					settings.Add(path, value);
				}
				setting.Json = EditJson(jsonString, settings);
				return await setting.RetrieveResult().ConfigureAwait(false);
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Edits run in dictionary enumeration order, and each edit parses and reserializes the
		/// whole JSON string.
		/// </summary>
		public static string EditJson(string json, Dictionary<string, EditValue> editValues, bool isRemoveParent = true)
		{
			var newJson = json;

			foreach (var editValue in editValues)
			{
				switch (editValue.Value.Kind)
				{
					case EditType.AddOrReplace:
						newJson = Update(newJson, editValue.Key, editValue.Value.Value);
						break;
					case EditType.Remove:
						newJson = Remove(newJson, editValue.Key, isRemoveParent);
						break;
				}
			}
			return newJson;
		}

		private static string Remove(string json, string jsonPath, bool isRemoveParent)
		{
			JObject jsonObject = JObject.Parse(json);
			JToken element = jsonObject.SelectToken(jsonPath);
			if (element != null)
			{
				// For an object member the token's parent is its JProperty, so removing the box
				// drops the whole key.
				JContainer box = element.Parent;
				JContainer parentBox = box.Parent;
				box.Remove();
				if (isRemoveParent)
				{
					// Climbs while the containing object is now empty, removing the property that
					// holds it; the root has no parent, so it stays. Example: removing $.a.b from
					// {"a":{"b":1}} removes b, then a, and leaves {}.
					while (parentBox != null && parentBox.Parent != null && !parentBox.HasValues)
					{
						var parentParentBox = parentBox.Parent;
						parentBox = parentParentBox.Parent;
						parentParentBox.Remove();
					}
				}
			}
			return jsonObject.ToString();
		}

		private static string Update(string json, string jsonPath, object value)
		{
			// The path is split only on dots, and its first segment stands for the root; for
			// example, "$.a.b" walks a and then b.
			var queue = new Queue<string>(jsonPath.Split('.'));
			JObject obj = JObject.Parse(json);

			// Dequeue unused element 
			queue.Dequeue();

			JProperty prop = null;
			JObject cont = obj;

			do
			{
				var pathValue = queue.Dequeue();
				if (string.IsNullOrEmpty(pathValue))
				{
					throw new NotSupportedException("Empty string in path is not supported.");
				}

				// Attempt to obtain JProperty instance by specifying a JSON path.
				var existing = cont.Property(pathValue);
				// Missing segments are created as empty objects, so the path is built as deep as
				// needed.
				if (existing == null)
				{
					// If target JProperty instance does not exist, add a new one with an empty object.
					var subTree = new JObject();
					prop = new JProperty(pathValue, subTree);
					cont.Add(prop);
					cont = subTree;
				}
				else
				{
					// If target JProperty instance exists, save for a value container in next loop.
					prop = existing;
					// If the existing value is not an object, cont becomes null and the loop ends,
					// so the value goes to this property.
					cont = prop.Value as JObject;
				}
				// Remaining number of JPath elements must be positive to continue.
			} while (queue.Count > 0 && cont != null);

			// Values of other types leave the property as it is, which for a newly built path is
			// an empty object.
			if (value is int)
			{
				prop.Value = (int)value;
			}
			else if (value is string)
			{
				prop.Value = (string)value;
			}
			else if (value is bool)
			{
				prop.Value = (bool)value;
			}
			else if (value == null)
			{
				prop.Value = null;
			}

			return obj.ToString();
		}

		public class SettingFile
		{
			static readonly string CACHE_DIR = "PackageCache";
			static readonly string TEMP_DIR = "Temp";

			private SettingData.DataType _dataType;

			private DirectoryInfo _cacheRootDir;
			private DirectoryInfo _packageCacheDir;

			private FileInfo _settingFile;
			private string _password;
			private FileInfo _settingJsonFile;
			private List<FileInfo> _settingFiles;

			public string Json
			{
				get
				{
					if (_settingJsonFile == null)
					{
						throw new InvalidOperationException();
					}
					return File.ReadAllText(_settingJsonFile.FullName);
				}
				set
				{
					if (_settingJsonFile == null)
					{
						throw new InvalidOperationException();
					}
					// Truncating first keeps no leftover bytes when the new text is shorter than
					// the old.
					using (var stream = _settingJsonFile.Open(FileMode.Truncate, FileAccess.Write))
					{
						var buff = Encoding.UTF8.GetBytes(value);
						stream.Write(buff, 0, buff.Length);
						stream.Flush();
					}
				}
			}

			public SettingFile()
			{
				// The work folder and its cache subfolder are created if they are missing; an
				// existing cache folder is reused.
				_cacheRootDir = new DirectoryInfo(SettingUtils.GetWorkDirectoryName());
				if (!_cacheRootDir.Exists)
				{
					_cacheRootDir.Create();
				}
				_packageCacheDir = _cacheRootDir.CreateSubdirectory(CACHE_DIR);
			}

			public async Task<bool> Initialize(FileInfo settingFile, string password = null)
			{
				_settingFile = settingFile;
				_dataType = SettingData.GetDataType(settingFile.FullName);
				_password = password;
				_settingJsonFile = null;

				// The temp folder is only scratch space for the packager and is deleted in the
				// finally block, even when extraction throws.
				var tempDir = _cacheRootDir.CreateSubdirectory(TEMP_DIR);
				try
				{
					if (_dataType == SettingData.DataType.PlainJson)
					{
						// Plain JSON is copied into the cache, so edits never touch the source
						// file.
						_settingJsonFile = new FileInfo(Path.Combine(_packageCacheDir.FullName, Path.GetFileName(_settingFile.FullName)));
						_settingFile.CopyTo(_settingJsonFile.FullName, true);
					}
					else
					{
						List<FileInfo> result;
						if (_dataType == SettingData.DataType.Package)
						{
							var packager = new FilePackager(tempDir);
							result = await packager.DPKExtract(_settingFile, _packageCacheDir, null).ConfigureAwait(false);
							_settingFiles = result;
							// Picks the first extracted file whose name ends in .json, ignoring
							// case; First throws if there is none.
							_settingJsonFile = _settingFiles
								.Where(e => e.FullName.EndsWith(".json", true, System.Globalization.CultureInfo.InvariantCulture)).First();
						}
						else if (_dataType == SettingData.DataType.EncryptedPackage)
						{
							var packager = new FilePackager(tempDir);
							result = await packager.DPKExtract(_settingFile, _packageCacheDir, new FilePackager.EncryptInfo() { Password = _password }).ConfigureAwait(false);
							_settingFiles = result;
							_settingJsonFile = _settingFiles
								.Where(e => e.FullName.EndsWith(".json", true, System.Globalization.CultureInfo.InvariantCulture)).First();
						}
					}
					// For any other data type no JSON file is set, so this returns false.
					return _settingJsonFile != null;
				}
				finally
				{
					if (tempDir.Exists)
					{
						tempDir.Delete(true);
					}
				}
			}

			public async Task<FileInfo> RetrieveResult()
			{
				var tempDir = _cacheRootDir.CreateSubdirectory(TEMP_DIR);
				try
				{
					if (_dataType == SettingData.DataType.PlainJson)
					{
						// The result goes to the cache root under the original file name and
						// overwrites any earlier result.
						return _settingJsonFile.CopyTo(Path.Combine(_cacheRootDir.FullName, Path.GetFileName(_settingFile.FullName)), true);
					}
					else if (_dataType == SettingData.DataType.Package)
					{
						var packager = new FilePackager(tempDir);
						// Repackages every extracted file, including the edited JSON, under the
						// original file name.
						return await packager.DPKArchive(_settingFiles, _cacheRootDir, Path.GetFileName(_settingFile.FullName), null);
					}
					else if (_dataType == SettingData.DataType.EncryptedPackage)
					{
						var packager = new FilePackager(tempDir);
						return await packager.DPKArchive(_settingFiles, _cacheRootDir, Path.GetFileName(_settingFile.FullName), new FilePackager.EncryptInfo() { Password = _password });
					}
					throw new InvalidOperationException();
				}
				finally
				{
					if (tempDir.Exists)
					{
						tempDir.Delete(true);
					}
				}
			}
		}
	}
}
