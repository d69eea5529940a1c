/*
 * Small shared helpers: a network reachability check, a JSON round-trip clone and a depth-first
 * walk over a NavigationItem tree.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Cysharp.Threading.Tasks;
using BraviLor.Scripts.Models;


namespace BraviLor.Scripts.Utilities {
	public static class Utils {
		public static bool CheckInternet() {
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		public static T DeepClone<T>(T obj) {
			// Only what Json.NET serializes survives the round trip, so members it skips come back
			// as defaults.
			var json = JsonConvert.SerializeObject(obj);

			return JsonConvert.DeserializeObject<T>(json);
		}
		
		public static IEnumerable<NavigationItem> AllItems(this NavigationItem root)
		{
			if (root is null) {
				yield break;
			}
			
			yield return root;
			
			if (root.SubNodes == null) {
				yield break;
			}
			
			// Yields in pre-order: a node first, then all of its first child's subtree before its
			// second child's.
			foreach (var node in root.SubNodes.SelectMany(AllItems)) {
				yield return node;
			}
		}
	}
}
