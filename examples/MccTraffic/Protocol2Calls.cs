using System;
using System.Collections.Generic;

using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Examples.MccTraffic
{
	/// <summary>
	/// The job calls of protocol 2 (--protocol2): job read, arrival, and the pickup leg of the
	/// values file's job completed with its pallets, as a pallets jobs part makes them.
	/// </summary>
	public static class Protocol2Calls
	{
		/// <summary>
		/// The values must hold jobDispatch, palletList and pallets; a missing key throws
		/// KeyNotFoundException and a non-numeric part throws FormatException.
		/// </summary>
		public static void MakeCalls(BaseMccDataHandler handler, Dictionary<string, string> values)
		{
			int dispatchId = Int32.Parse(values["jobDispatch"]);
			handler.SendJobReadByDriver(dispatchId);
			handler.SendArriveSitePacket(dispatchId, 0, ArriveTypes.Arrived, LegTypes.Pickup);

			PalletsPickupLeg leg = new PalletsPickupLeg();
			leg.DispatchId = dispatchId;
			PalletsPickupCompletedAction pickup = new PalletsPickupCompletedAction();
			// palletList has the form "<a>v<b>", so "12v3" gives ListId(12, 3); with fewer than
			// two parts the index throws.
			string[] palletList = values["palletList"].Split('v');
			pickup.PalletListId = new ListId(Int32.Parse(palletList[0]), Int32.Parse(palletList[1]));
			// pallets has the form "<type>x<count>" joined by '+', so "1x4+2x6" gives two loads,
			// type 1 count 4 and type 2 count 6.
			foreach (string pair in values["pallets"].Split('+'))
			{
				string[] parts = pair.Split('x');
				PalletLoad pallet = new PalletLoad();
				pallet.PalletType = Int32.Parse(parts[0]);
				pallet.Count = Int32.Parse(parts[1]);
				pickup.Pallets.Add(pallet);
			}
			PalletsQuestionCompletedAction question = new PalletsQuestionCompletedAction();
			question.AnsweredQuestions = new AnsweredQuestions(new ListId(0, 0), new List<Answer>(), null);
			leg.CompletedActions.Add(pickup);
			leg.CompletedActions.Add(question);
			handler.SendLegCompleted(leg);
		}
	}
}
