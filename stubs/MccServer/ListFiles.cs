// Stand-in for the MCC back-office server: the lists it serves, read from text files.
//
// List file format. A list is the file lists/<id>v<version>.txt beside the server (for example
// lists/100v1.txt is list 100 version 1). Empty lines and lines starting with '#' are skipped.
// Fields are separated by '|'.
//   First line: the list type (a ListTypes name: Poi, PoiCategory, DelayReasons, Divisions, ...),
//     for a Poi list followed by its category: categoryListId|categoryListVersion|categoryItemId|
//     categoryUniqueKey; a last field "default" sends the list as a default list.
//       Poi|101|1|1|1001
//       DelayReasons|default
//   Then one item a line:
//     Poi:         itemId|name|description|latitude|longitude|radius
//                  (latitude and longitude in decimal degrees, south and west negative; they are
//                  sent as ddmm.mmmm as LatLong holds them; radius in metres)
//     PoiCategory: itemId|uniqueKey|name|categoryType|alert|alertAutoDismiss|alertDuration|
//                  alertTextToSpeech|massDeclaration|phoneCall|fuelStation
//                  (categoryType a CategoryTypes name; flags true/false; duration in seconds)
//     Trailers:    itemId|name|esn (the trailer's 6-byte ESN as 12 hex digits)
//     FuelStations: itemId|name|latitude|longitude|radius
//     QuestionList (first line "QuestionList|signature" when the answers need a signature):
//                  itemId|question|type|correctAnswer|checked|incorrectMessage
//                  (type a QuestionTypes name: YesNo, FreeText, Display; correctAnswer Y or N;
//                  checked true/false; the last three tell of trip checks)
//     other types: itemId|name (plain list items)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using MelbeMex.Sys.GPS;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// Finds list files in the lists folder and builds the project's list classes from them.
	/// </summary>
	public class ListFiles
	{
		private const string DEFAULT_FLAG = "default";

		private readonly string _folder;

		public ListFiles(string folder)
		{
			_folder = folder;
		}

		public string Folder
		{
			get { return _folder; }
		}

		/// <summary>
		/// The file of a list version; for version -1 the highest version there is. Null when there
		/// is no such file.
		/// </summary>
		public string FindFile(int id, int version)
		{
			if (version != -1)
			{
				string path = Path.Combine(_folder, string.Format("{0}v{1}.txt", id, version));
				return File.Exists(path) ? path : null;
			}

			string found = null;
			int highest = -1;
			if (Directory.Exists(_folder))
			{
				foreach (string path in Directory.GetFiles(_folder, id + "v*.txt"))
				{
					string name = Path.GetFileNameWithoutExtension(path);
					int fileVersion;
					if (Int32.TryParse(name.Substring(name.IndexOf('v') + 1), out fileVersion) && fileVersion > highest)
					{
						highest = fileVersion;
						found = path;
					}
				}
			}
			return found;
		}

		/// <summary>
		/// The version in a list file's name ("100v3.txt" gives 3).
		/// </summary>
		public static int VersionOf(string path)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			return Int32.Parse(name.Substring(name.IndexOf('v') + 1));
		}

		/// <summary>
		/// Reads a list file into a list with the given id; isDefault tells whether the file says
		/// "default".
		/// </summary>
		public static IList Read(string path, ListId id, out bool isDefault)
		{
			List<string[]> lines = new List<string[]>();
			foreach (string line in File.ReadAllLines(path))
			{
				string text = line.Trim();
				if (text.Length > 0 && !text.StartsWith("#"))
				{
					lines.Add(text.Split('|'));
				}
			}

			string[] header = lines[0];
			isDefault = header[header.Length - 1].Trim().Equals(DEFAULT_FLAG, StringComparison.OrdinalIgnoreCase);
			ListTypes listType = (ListTypes)Enum.Parse(typeof(ListTypes), header[0].Trim(), true);

			List list;
			if (listType == ListTypes.QuestionList)
			{
				list = new QuestionList(header.Length > 1 && header[1].Trim() == "signature");
			}
			else if (listType == ListTypes.Poi)
			{
				PoiList poiList = new PoiList();
				poiList.CategoryListId = new ListId(ToInt(header[1]), ToInt(header[2]));
				poiList.CategoryListItemId = ToInt(header[3]);
				poiList.CategoryListItemUniqueKey = ToInt(header[4]);
				list = poiList;
			}
			else
			{
				list = new List(listType);
			}
			list.Id = id;

			for (int i = 1; i < lines.Count; i++)
			{
				list.ListItems.Add(ReadItem(listType, lines[i]));
			}
			return list;
		}

		private static IListItem ReadItem(ListTypes listType, string[] fields)
		{
			switch (listType)
			{
				case ListTypes.Poi:
					PoiListItem poi = new PoiListItem();
					poi.ItemId = ToInt(fields[0]);
					poi.Name = fields[1].Trim();
					poi.Description = fields[2].Trim();
					LatLong centre = new LatLong(new Coordinate(ToDouble(fields[3])).DegreesDecimalMinutes, new Coordinate(ToDouble(fields[4])).DegreesDecimalMinutes);
					poi.Location = new Location(centre, ToInt(fields[5]));
					return poi;

				case ListTypes.PoiCategory:
					CategoryItem category = new CategoryItem();
					category.ItemId = ToInt(fields[0]);
					category.UniqueKey = ToInt(fields[1]);
					category.Name = fields[2].Trim();
					category.CategoryType = (CategoryTypes)Enum.Parse(typeof(CategoryTypes), fields[3].Trim(), true);
					category.Alert = ToBool(fields[4]);
					category.AlertAutoDismiss = ToBool(fields[5]);
					category.AlertDuration = ToInt(fields[6]);
					category.AlertTextToSpeech = fields[7].Trim();
					category.MassDeclaration = ToBool(fields[8]);
					category.PhoneCall = ToBool(fields[9]);
					category.FuelStation = ToBool(fields[10]);
					return category;

				case ListTypes.Trailers:
					byte[] esn = new byte[fields[2].Trim().Length / 2];
					for (int i = 0; i < esn.Length; i++)
					{
						esn[i] = Convert.ToByte(fields[2].Trim().Substring(i * 2, 2), 16);
					}
					return new TrailerItem(ToInt(fields[0]), fields[1].Trim(), esn);

				case ListTypes.FuelStations:
					return new FuelStationItem(ToInt(fields[0]), fields[1].Trim(), ToDouble(fields[2]), ToDouble(fields[3]), ToInt(fields[4]));

				case ListTypes.QuestionList:
					QuestionItem question = new QuestionItem();
					question.ItemId = ToInt(fields[0]);
					question.Name = fields[1].Trim();
					question.QuestionType = (QuestionTypes)Enum.Parse(typeof(QuestionTypes), fields[2].Trim(), true);
					question.CorrectAnswer = fields[3].Trim();
					question.IsAnswerChecked = ToBool(fields[4]);
					question.IncorrectAnswerMessage = fields[5].Trim();
					return question;

				default:
					return new ListItem(ToInt(fields[0]), fields[1].Trim());
			}
		}

		private static int ToInt(string text)
		{
			return Int32.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		private static double ToDouble(string text)
		{
			return Double.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		private static bool ToBool(string text)
		{
			return Boolean.Parse(text.Trim());
		}
	}
}
