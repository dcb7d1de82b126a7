/*
 * Fetches a player's level by name over HTTP and turns the reply into an integer.
 */
using System;
using Authorization;

namespace DraneTra {
	public class ReachPlayer {
		public static int GetPlayerBlackLevel(String name) {
			String api = "http://banlist.example:8899/api/banlevel?id=" + Uri.EscapeDataString(name ?? String.Empty);
			String result = BackStage.Get(api);
			if (result.Contains("false")) return -1;
			// A numeric reply of 3 returns 2; replies containing "false" already returned -1.
			return Convert.ToInt32(result) - 1;
		}
	}
}
