using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

using MelbeMex.Stubs.Devices;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.CheckWaypoint;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// Lists from the MCC stand-in (J12), POI way-points and their arrival alerts (J13, J14), run
	/// through the program's ListModel ("Lists"), CheckWaypointModel ("CheckWaypoint"), the data
	/// handler and the GPS stand-in; then the rules they rest on.
	/// </summary>
	[Collection("Shell")]
	public class ListTests
	{
		// Places in decimal degrees: the POIs of lists 100 and 102, and a place far from them all.
		private const double FLINDERS_LAT = -37.8183, FLINDERS_LON = 144.9671;
		private const double MARKET_LAT = -37.8076, MARKET_LON = 144.9568;
		private const double SOUTHERN_CROSS_LAT = -37.8184, SOUTHERN_CROSS_LON = 144.9525;
		private const double FAR_LAT = -37.7000, FAR_LON = 145.1000;

		private readonly ShellFixture _shell;

		public ListTests(ShellFixture shell)
		{
			_shell = shell;
		}

		#region Helpers

		private static ListModel Lists
		{
			get { return (ListModel)((ModelList)ServicesList.Instance["Models"]).GetModel("Lists"); }
		}

		private static CheckWaypointModel Waypoints
		{
			get { return (CheckWaypointModel)((ModelList)ServicesList.Instance["Models"]).GetModel("CheckWaypoint"); }
		}

		private IList Cached(int id, int version)
		{
			return (IList)_shell.Invoke(delegate { return Lists.GetListNoDownload(new ListId(id, version)); });
		}

		/// <summary>
		/// A GPS fix at a place in decimal degrees, now.
		/// </summary>
		private void DriveTo(double latitude, double longitude)
		{
			_shell.GpsFix(DateTime.UtcNow, latitude, longitude);
		}

		/// <summary>
		/// The POI message on show (null when another screen shows): its title, its description and
		/// whether it has an image.
		/// </summary>
		private string[] PoiMessage()
		{
			return (string[])_shell.Invoke(delegate
			{
				POIMessageScreen screen = ShellFixture.Find<Screen>(_shell.Process, null) as POIMessageScreen;
				if (screen == null)
				{
					return null;
				}
				ImageCell image = (ImageCell)typeof(POIMessageScreen).GetField("_imageCell", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
				return new string[] { TextOf(screen, "_titleText"), TextOf(screen, "_descriptionText"), image.Image == null ? "no image" : "image" };
			});
		}

		private static string TextOf(POIMessageScreen screen, string field)
		{
			return ((TextCell)typeof(POIMessageScreen).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen)).Text;
		}

		/// <summary>
		/// A ListModel of its own, as the program starts one, reading and writing fileName.
		/// </summary>
		private static ListModel NewListModel(string fileName)
		{
			ConfigurationSection section = new ConfigurationSection("Lists");
			section.GetStrings()["SavedFileName"] = fileName;
			ListModel model = new ListModel();
			model.Initialise("Lists", section);
			return model;
		}

		/// <summary>
		/// What a program started anew holds: a new ListModel that loaded a copy of fileName.
		/// </summary>
		private static ListModel Restarted(string fileName)
		{
			string copy = "restart-" + fileName;
			File.Copy(Path.Combine(ShellFixture.BaseDirectory, fileName), Path.Combine(ShellFixture.BaseDirectory, copy), true);
			ListModel model = NewListModel(copy);
			typeof(ListModel).GetMethod("LoadListsFromFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, null);
			return model;
		}

		private static List List(ListTypes type, int id, int version, params string[] names)
		{
			List list = new List(type);
			list.Id = new ListId(id, version);
			for (int i = 0; i < names.Length; i++)
			{
				list.ListItems.Add(new ListItem(i + 1, names[i]));
			}
			return list;
		}

		private static string Names(IList list)
		{
			List<string> names = new List<string>();
			foreach (ListItem item in list.ListItems)
			{
				names.Add(item.Name);
			}
			return string.Join(",", names.ToArray());
		}

		#endregion

		#region Jobs

		[Fact]
		public void ListAskedForIsRequestedOnceADriverIsInKeptInListDatAndServedFromItAfterARestart()
		{
			// Nobody logged in: the request waits, and goes out 10 s after the login.
			Assert.Empty(ShellFixture.Logins.UsersLoggedIn("MccLoginProvider"));
			IList waited = null;
			_shell.Invoke(delegate { return Lists.GetList(new ListId(7, 1), delegate(IList list) { waited = list; }); });
			Thread.Sleep(2000);
			Assert.DoesNotContain("REQUEST LIST 7v1", _shell.ServerOutput);
			_shell.LogIn("123456", "1234");
			try
			{
				DateTime loggedIn = DateTime.UtcNow;
				ShellFixture.Wait(delegate { return _shell.ServerOutput.Contains("REQUEST LIST 7v1"); }, 20000);
				Assert.InRange((DateTime.UtcNow - loggedIn).TotalSeconds, 8, 15);
				ShellFixture.Wait(delegate { return waited != null; }, 10000);
				Assert.Equal("Damaged,Refused", Names(waited));

				// A driver logged in: the request goes out at once.
				IList received = null;
				IList first = (IList)_shell.Invoke(delegate { return Lists.GetList(new ListId(6, 1), delegate(IList list) { received = list; }); });
				Assert.Null(first);
				ShellFixture.Wait(delegate { return received != null; }, 5000);
				Assert.Contains("REQUEST LIST 6v1", _shell.ServerOutput);
				Assert.Equal(ListTypes.Divisions, received.ListType);
				Assert.Equal("North,South", Names(received));
				Assert.Same(received, Cached(6, 1));

				// Kept in list.dat: the program started anew serves both without asking the MCC.
				ShellFixture.Wait(delegate { return File.Exists(Path.Combine(ShellFixture.BaseDirectory, "list.dat")) && Restarted("list.dat").GetListNoDownload(new ListId(6, 1)) != null; }, 15000);
				ListModel restarted = Restarted("list.dat");
				Assert.Equal("North,South", Names(restarted.GetList(new ListId(6, 1), null)));
				Assert.Equal("Damaged,Refused", Names(restarted.GetList(new ListId(7, 1), null)));
			}
			finally
			{
				_shell.LogOut();
			}
		}

		[Fact]
		public void ArrivingAtAPoiWhoseCategoryAlertsShowsItsMessageUntilOkOrLeaving()
		{
			DriveTo(FAR_LAT, FAR_LON);
			_shell.LogIn("123456", "1234");
			try
			{
				// The POI list arrives and asks for its category list; then its way-points are built.
				int logStart = ShellFixture.ReadLog().Length;
				_shell.ServerCommand("list 100 1");
				ShellFixture.Wait(delegate { return Cached(100, 1) != null && Cached(101, 1) != null; }, 10000);
				ShellFixture.Wait(delegate { return Regex.IsMatch(ShellFixture.ReadLog().Substring(logStart), "Refresh Poiwaypoints. Added: [1-9]"); }, 10000);

				DriveTo(FLINDERS_LAT, FLINDERS_LON);
				ShellFixture.Wait(delegate { return PoiMessage() != null; }, 15000);
				Assert.Equal(new string[] { "Flinders Street", "Flinders Street station, Melbourne", "image" }, PoiMessage());
				_shell.Press("Ok");
				ShellFixture.Wait(delegate { return PoiMessage() == null; }, 5000);
				Assert.Equal("About", _shell.CurrentScreen.Name);

				// Out and in again, then away while the message still shows: leaving closes it.
				DriveTo(FAR_LAT, FAR_LON);
				DriveTo(FLINDERS_LAT, FLINDERS_LON);
				ShellFixture.Wait(delegate { return PoiMessage() != null; }, 10000);
				DriveTo(FAR_LAT, FAR_LON);
				ShellFixture.Wait(delegate { return PoiMessage() == null; }, 5000);

				// From one POI straight into the next: the first one's message goes, the next one's stays.
				DriveTo(FLINDERS_LAT, FLINDERS_LON);
				ShellFixture.Wait(delegate { return PoiMessage() != null; }, 10000);
				DriveTo(SOUTHERN_CROSS_LAT, SOUTHERN_CROSS_LON);
				ShellFixture.Wait(delegate { return PoiMessage() != null && PoiMessage()[0] == "Southern Cross"; }, 10000);
				Thread.Sleep(2000);
				Assert.Equal("Southern Cross", PoiMessage()[0]);
				_shell.Press("Ok");
				DriveTo(FAR_LAT, FAR_LON);

				// A POI whose category does not alert: arriving shows nothing.
				_shell.ServerCommand("list 102 1");
				ShellFixture.Wait(delegate { return Cached(102, 1) != null; }, 10000);
				DriveTo(MARKET_LAT, MARKET_LON);
				ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("Arrived: Queen Victoria Market"); }, 15000);
				Thread.Sleep(3000);
				Assert.Null(PoiMessage());

				// The first list's POIs still alert after the second list arrived.
				DriveTo(FLINDERS_LAT, FLINDERS_LON);
				ShellFixture.Wait(delegate { return PoiMessage() != null; }, 15000);
				_shell.Press("Ok");
				DriveTo(FAR_LAT, FAR_LON);

				// A POI list of another category list (103, alert dismissed by itself) still alerts
				// after category list 101 arrives again, and its message goes without Ok.
				List categories = new List(ListTypes.PoiCategory);
				categories.Id = new ListId(103, 1);
				CategoryItem category = new CategoryItem();
				category.ItemId = 1;
				category.UniqueKey = 1031;
				category.Name = "Museum";
				category.CategoryType = CategoryTypes.Depot;
				category.Alert = true;
				category.AlertAutoDismiss = true;
				categories.ListItems.Add(category);
				PoiList pois = new PoiList();
				pois.Id = new ListId(105, 1);
				pois.CategoryListId = new ListId(103, 1);
				pois.CategoryListItemId = 1;
				pois.CategoryListItemUniqueKey = 1031;
				PoiListItem poi = new PoiListItem();
				poi.ItemId = 1;
				poi.Name = "Melbourne Museum";
				poi.Location = new Location(new LatLong(-3748.198, 14458.302), 150);
				pois.ListItems.Add(poi);
				MethodInfo received = typeof(ListModel).GetMethod("ListReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null);
				logStart = ShellFixture.ReadLog().Length;
				_shell.Invoke(delegate { received.Invoke(Lists, new object[] { categories }); received.Invoke(Lists, new object[] { pois }); return null; });
				ShellFixture.Wait(delegate { return Regex.Matches(ShellFixture.ReadLog().Substring(logStart), "End - Refresh Poiwaypoints").Count == 2; }, 10000);
				logStart = ShellFixture.ReadLog().Length;
				_shell.ServerCommand("list 101 1");
				ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Substring(logStart).Contains("End - Refresh Poiwaypoints"); }, 10000);
				DriveTo(-37.8033, 144.9717);
				ShellFixture.Wait(delegate { return PoiMessage() != null && PoiMessage()[0] == "Melbourne Museum"; }, 15000);
				ShellFixture.Wait(delegate { return PoiMessage() == null; }, 15000);
			}
			finally
			{
				DriveTo(FAR_LAT, FAR_LON);
				_shell.LogOut();
			}
		}

		[Fact]
		public void DefaultListAndMultiListPushedByTheServerReplaceTheOlderVersions()
		{
			_shell.LogIn("123456", "1234");
			try
			{
				_shell.ServerCommand("list 5 1 default");
				ShellFixture.Wait(delegate { return Cached(5, 1) != null; }, 10000);
				_shell.ServerCommand("list 5 2 default");
				ShellFixture.Wait(delegate { return Cached(5, 2) != null; }, 10000);
				Assert.Null(Cached(5, 1));
				Assert.Equal("Traffic,Loading delay,Breakdown,Road closed", Names(Cached(5, -1)));

				// A POI list pushed, then its newer version pushed, then the fleet's default set.
				_shell.ServerCommand("list 104 1");
				ShellFixture.Wait(delegate { return Cached(104, 1) != null; }, 10000);
				_shell.ServerCommand("list 104 2");
				ShellFixture.Wait(delegate { return Cached(104, 2) != null && Cached(104, 1) == null; }, 10000);
				List<IList> pois = (List<IList>)_shell.Invoke(delegate { return Lists.GetPoiLists(); });
				Assert.DoesNotContain(pois, delegate(IList list) { return list.Id.Id == 104 && list.Id.Version == 1; });
				_shell.ServerCommand("multilist 104 3");
				ShellFixture.Wait(delegate { return Cached(104, 3) != null; }, 10000);
				Assert.Contains("REQUEST LIST 104v3", _shell.ServerOutput);
				Assert.Null(Cached(104, 2));
				pois = (List<IList>)_shell.Invoke(delegate { return Lists.GetPoiLists(); });
				Assert.Contains(pois, delegate(IList list) { return list.Id.Equals(new ListId(104, 3)); });
				Assert.DoesNotContain(pois, delegate(IList list) { return list.Id.Id == 104 && list.Id.Version == 2; });

				// An older version pushed after the newer one is not kept, nor used for way-points.
				int logStart = ShellFixture.ReadLog().Length;
				_shell.ServerCommand("list 104 2");
				ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Substring(logStart).Contains("Received list id 104 ver 2"); }, 10000);
				Assert.Null(Cached(104, 2));
				pois = (List<IList>)_shell.Invoke(delegate { return Lists.GetPoiLists(); });
				Assert.DoesNotContain(pois, delegate(IList list) { return list.Id.Id == 104 && list.Id.Version == 2; });
				Assert.NotNull(Cached(104, 3));
			}
			finally
			{
				_shell.LogOut();
			}
		}

		#endregion

		#region Rules

		[Fact]
		public void LatestVersionIsTheHighestCachedOneAndAnExactVersionMustBeCached()
		{
			ListModel model = NewListModel("rules-latest.dat");
			// Every version kept in use, so none is pruned.
			model.CheckListBeingUsed += delegate(ListId id, ref bool used) { used = true; };
			model.AddLists(new List<IList> { List(ListTypes.Divisions, 9, 3, "three"), List(ListTypes.Divisions, 9, 7, "seven"), List(ListTypes.Trailers, 10, 1, "one") });

			Assert.Equal("seven", Names(model.GetListNoDownload(new ListId(9, -1))));
			Assert.Equal("three", Names(model.GetListNoDownload(new ListId(9, 3))));
			Assert.Equal("one", Names(model.GetListNoDownload(new ListId(10, -1))));
			Assert.Null(model.GetListNoDownload(new ListId(9, 5)));
			Assert.Null(model.GetListNoDownload(new ListId(11, -1)));
		}

		[Fact]
		public void OlderVersionsArePrunedUnlessInUse()
		{
			ListModel model = NewListModel("rules-prune.dat");
			model.AddLists(new List<IList> { List(ListTypes.Divisions, 9, 2), List(ListTypes.Divisions, 9, 5), List(ListTypes.Divisions, 9, 3), List(ListTypes.Trailers, 10, 1) });
			Assert.NotNull(model.GetListNoDownload(new ListId(9, 5)));
			Assert.Null(model.GetListNoDownload(new ListId(9, 2)));
			Assert.Null(model.GetListNoDownload(new ListId(9, 3)));
			Assert.NotNull(model.GetListNoDownload(new ListId(10, 1)));

			ListModel keeping = NewListModel("rules-prune-keep.dat");
			keeping.CheckListBeingUsed += delegate(ListId id, ref bool used) { used = id.Version == 2; };
			keeping.AddLists(new List<IList> { List(ListTypes.Divisions, 9, 2), List(ListTypes.Divisions, 9, 3), List(ListTypes.Divisions, 9, 4) });
			Assert.NotNull(keeping.GetListNoDownload(new ListId(9, 2)));
			Assert.Null(keeping.GetListNoDownload(new ListId(9, 3)));
			Assert.NotNull(keeping.GetListNoDownload(new ListId(9, 4)));
		}

		[Fact]
		public void ListDatHoldsEveryKindOfListAsWritten()
		{
			string file = "rules-roundtrip.dat";
			File.Delete(Path.Combine(ShellFixture.BaseDirectory, file));
			PoiList pois = new PoiList();
			pois.Id = new ListId(100, 4);
			pois.CategoryListId = new ListId(101, 2);
			pois.CategoryListItemId = 1;
			pois.CategoryListItemUniqueKey = 1001;
			PoiListItem poi = new PoiListItem();
			poi.ItemId = 1;
			poi.Name = "Depot | gate 2";
			poi.Description = "Back gate";
			poi.Location = new Location(new LatLong(-3749.098, 14458.026), 150);
			pois.ListItems.Add(poi);
			List categories = new List(ListTypes.PoiCategory);
			categories.Id = new ListId(101, 2);
			CategoryItem category = new CategoryItem();
			category.ItemId = 1;
			category.UniqueKey = 1001;
			category.Name = "Depot";
			category.CategoryType = CategoryTypes.Depot;
			category.Alert = true;
			category.AlertDuration = 30;
			category.AlertTextToSpeech = "Arriving";
			category.PhoneCall = true;
			categories.ListItems.Add(category);

			NewListModel(file).AddLists(new List<IList> { List(ListTypes.DelayReasons, 5, 1, "Traffic", "Road closed"), pois, categories });
			ShellFixture.Wait(delegate { return File.Exists(Path.Combine(ShellFixture.BaseDirectory, file)); }, 5000);
			ListModel loaded = Restarted(file);

			Assert.Equal("Traffic,Road closed", Names(loaded.GetListNoDownload(new ListId(5, 1))));
			PoiList loadedPois = (PoiList)loaded.GetListNoDownload(new ListId(100, 4));
			Assert.Equal(new ListId(101, 2), loadedPois.CategoryListId);
			Assert.Equal(1001, loadedPois.CategoryListItemUniqueKey);
			PoiListItem loadedPoi = (PoiListItem)loadedPois.ListItems[0];
			Assert.Equal("Depot | gate 2", loadedPoi.Name);
			Assert.Equal("Back gate", loadedPoi.Description);
			Assert.Equal(-3749.098, loadedPoi.Location.CentrePoint.Latitude);
			Assert.Equal(14458.026, loadedPoi.Location.CentrePoint.Longitude);
			Assert.Equal(150, loadedPoi.Location.Radius);
			CategoryItem loadedCategory = (CategoryItem)loaded.GetListNoDownload(new ListId(101, 2)).ListItems[0];
			Assert.Equal(ListTypes.PoiCategory, loaded.GetListNoDownload(new ListId(101, 2)).ListType);
			Assert.Equal(CategoryTypes.Depot, loadedCategory.CategoryType);
			Assert.True(loadedCategory.Alert);
			Assert.True(loadedCategory.PhoneCall);
			Assert.Equal(30, loadedCategory.AlertDuration);
			Assert.Equal("Arriving", loadedCategory.AlertTextToSpeech);
		}

		[Fact]
		public void PositionIsInsideAnAreaUpToItsRadius()
		{
			// Centre -37 49.098', 144 58.026'; one minute of latitude is about 1852 m.
			Area area = new Area(new Location(new LatLong(-3749.098, 14458.026), 150), null);
			Assert.True(area.InArea(-3749.098, 14458.026));
			Assert.True(area.InArea(-3749.098 + 0.054, 14458.026));   // about 100 m north
			Assert.True(area.InArea(-3749.098 - 0.070, 14458.026));   // about 130 m south
			Assert.False(area.InArea(-3749.098 + 0.108, 14458.026));  // about 200 m north
			Assert.False(area.InArea(3749.098, 14458.026));           // the same place north of the equator
			Assert.False(area.InArea(-3749.098, 14558.026));          // a degree east
		}

		/// <summary>
		/// A way-point that records what the check-waypoint model tells it.
		/// </summary>
		private class RecordingWaypoint : ICheckWaypoint
		{
			public readonly List<string> Events = new List<string>();
			private readonly Area _approachArea;
			private readonly Area _arrivedArea;

			public RecordingWaypoint(LatLong centre)
			{
				_approachArea = new Area(new Location(centre, 1000), this);
				_arrivedArea = new Area(new Location(centre, 100), this);
			}

			public void Approach() { Events.Add("Approach"); }
			public void Arrived() { Events.Add("Arrived"); }
			public void Departed() { Events.Add("Departed"); }
			public ApproachNotification ApproachRequired { get { return ApproachNotification.ApproachDistance; } }
			public Area ApproachArea { get { return _approachArea; } }
			public Area ArrivedArea { get { return _arrivedArea; } }
			public double Latitude { get { return _arrivedArea.Location.CentrePoint.Latitude; } }
			public double Longitude { get { return _arrivedArea.Location.CentrePoint.Longitude; } }
			public int ApproachDistance { get { return 600; } }
			public string WaypointName { get { return "Recording"; } }
		}

		[Fact]
		public void WaypointIsApproachedThenArrivedAtThenDepartedFrom()
		{
			// Near the Cape Otway lighthouse, far from every POI of the sample lists.
			const double LAT = -38.8570, LON = 143.5110;
			const double MINUTE = 1.0 / 60;
			RecordingWaypoint waypoint = new RecordingWaypoint(new LatLong(-3851.42, 14330.66));
			DriveTo(LAT + 0.1, LON);
			_shell.Invoke(delegate { Waypoints.AddCheckWaypoint(waypoint); return null; });
			try
			{
				DriveTo(LAT + 0.45 * MINUTE, LON);   // about 830 m: in the approach area, beyond the approach distance
				Assert.Empty(waypoint.Events);
				DriveTo(LAT + 0.25 * MINUTE, LON);   // about 460 m: approaching
				Assert.Equal(new string[] { "Approach" }, waypoint.Events);
				DriveTo(LAT + 0.02 * MINUTE, LON);   // about 40 m: arrived (still approaching on this fix)
				DriveTo(LAT, LON);                   // still inside: nothing new
				Assert.Equal(new string[] { "Approach", "Approach", "Arrived" }, waypoint.Events);
				Assert.True((bool)_shell.Invoke(delegate { return Waypoints.IsWaypointInside(waypoint); }));
				DriveTo(LAT + 0.25 * MINUTE, LON);   // out of the arrived area: departed
				DriveTo(LAT + 0.1, LON);
				Assert.Equal(new string[] { "Approach", "Approach", "Arrived", "Departed" }, waypoint.Events);
				Assert.False((bool)_shell.Invoke(delegate { return Waypoints.IsWaypointInside(waypoint); }));
			}
			finally
			{
				_shell.Invoke(delegate { Waypoints.RemoveCheckWaypoint(waypoint); return null; });
			}
		}

		#endregion
	}
}
