/*
 * Builds a tree of story units from parsed dictionaries; each Unit keeps its parent, its child
 * list and its next and previous siblings. Parse passes a hash to each subclass parser in a fixed
 * order and keeps the first non-null result, so a hash that two parsers accept goes to the earlier
 * one. The static helpers read typed values, falling back to a default when the key is missing,
 * null or unparsable.
 */
using System;
using System.Collections.Generic;

namespace Cyvanor {
	public class Unit {
		public const string			UNITS_KEY = "units";
		protected Unit				_Parent;
		protected Unit				_Next;
		protected Unit				_Previous;
		public List<Unit>			Units = new List<Unit>();

		public Unit() {
		}

		public Unit GetParent() {
			return _Parent;
		}

		/// <summary>
		/// Links both ways, so u's previous points back to this unit.
		/// </summary>
		public void SetNext(Unit u) {
			_Next = u;
			if (u != null) u._Previous = this;
		}

		public Unit GetNext() {
			return _Next;
		}

		public Unit GetPrevious() {
			return _Previous;
		}

		public void UnitsAdd(Unit u) {
			u._Parent = this;
			Units.Add(u);
		}

		public void UnitsInsert(int index, Unit u) {
			u._Parent = this;
			Units.Insert(index, u);
		}

		/// <summary>
		/// Only the list entry is removed; _Parent and the sibling links stay set.
		/// </summary>
		public void RemoveSelf() {
			if (_Parent == null) return;
			_Parent.Units.Remove(this);
		}

		public static Unit Parse(Dictionary<string, object> h) {
			Unit u = null;
			if (u == null) u = ArticleChoice.		Parse(h);
			if (u == null) u = ArticleSelector.		Parse(h);
			if (u == null) u = ArticleText.			Parse(h);
			if (u == null) u = ArticleImage.		Parse(h);
			if (u == null) u = ArticleSound.		Parse(h);
			if (u == null) u = ArticleCamera.		Parse(h);
			if (u == null) u = ArticleMovie.		Parse(h);
			if (u == null) u = ArticlePiece.		Parse(h);
			if (u == null) u = ArticleBlock.		Parse(h);
			if (u == null) u = ActJump.				Parse(h);
			if (u == null) u = ActEffect.			Parse(h);
			if (u == null) u = ActFar.				Parse(h);
			if (u == null) u = ActFix.				Parse(h);
			if (u == null) u = ActMove.				Parse(h);
			if (u == null) u = ActShake.			Parse(h);
			if (u == null) u = ActSwap.				Parse(h);
			if (u == null) u = ActParticles.		Parse(h);
			return u;
		}

	#region Virtual

		public virtual string ToTitle() {
			return "[Unit]";
		}

		public virtual Dictionary<string, object> ToHash() {
			return null;
		}
	#endregion
	#region Operations

		/// <summary>
		/// Depth-first: each child and all its descendants are searched before the next child, and
		/// this unit itself is never tested.
		/// </summary>
		public Unit Search<type>() {
			foreach(Unit u in Units) {
				if (u is type) return u;
				Unit u2 = u.Search<type>();
				if (u2 != null) return u2;
			}
			return null;
		}
	#endregion
	#region Factory

		/// <summary>
		/// Returns false only for a null or empty list. Entries that aren't hashes, or that no
		/// parser accepts, are skipped, and true is still returned.
		/// </summary>
		public bool RetrieveUnits(List<object> list) {
			if (list == null || list.Count == 0) return false;
			foreach(object a in list) {
				Dictionary<string, object> h = a as Dictionary<string, object>;
				if (h == null) continue;
				Unit u = Parse(h);
				if (u == null) continue;
				UnitsAdd(u);
			}
			return true;
		}

		public bool RetrieveUnits(Dictionary<string, object> hash, string key) {
			if (!hash.ContainsKey(key) || hash[key] == null) return false;
			// A value that isn't a List<object> becomes null here, so the call returns false.
			return RetrieveUnits(hash[key] as List<object>);
		}

		protected static T EnumParse<T>(Dictionary<string, object> hash, string key) {
			if (!hash.ContainsKey(key) || hash[key] == null) return default(T);
			// Matches by exact, case-sensitive enum name; with no match the result is default(T),
			// whose underlying value is 0.
			foreach(T t in Enum.GetValues(typeof(T))) {
				if (t.ToString() == hash[key].ToString()) return t;
			}
			return default(T);
		}

		protected static bool BoolParse(Dictionary<string, object> hash, string key) {
			if (!hash.ContainsKey(key) || hash[key] == null) return false;
			bool r = false;
			// Boolean.TryParse accepts only "true" or "false" in any letter case, so "1" or "yes"
			// give false.
			return (Boolean.TryParse(hash[key].ToString(), out r)) ? r : false;
		}

		protected static string StringParse(Dictionary<string, object> hash, string key) {
			if (!hash.ContainsKey(key) || hash[key] == null) return null;
			return hash[key].ToString();
		}

		protected static int IntParse(Dictionary<string, object> hash, string key) {
			if (!hash.ContainsKey(key) || hash[key] == null) return 0;
			int r = 0;
			// Inputs such as "12.5", or numbers out of Int32 range, fail TryParse and give 0.
			return (!Int32.TryParse(hash[key].ToString(), out r)) ? 0 : r;
		}

		protected static float FloatParse(Dictionary<string, object> hash, string key) {
			if (!hash.ContainsKey(key) || hash[key] == null) return 0f;
			float r = 0f;
			// Both branches return r, which TryParse sets to 0 on failure; parsing follows the
			// current culture.
			return (!Single.TryParse(hash[key].ToString(), out r)) ? r : r;
		}
	#endregion
	}

	public class Act : Unit {
		public const string ACT_KEY = "act";
	}

	public class Article : Unit {
		public const string ARTICLE_KEY = "article";

#region Virtual

		public virtual List<Dictionary<string, object>> ToChildrenHash() {
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
			// Children that don't override ToHash add null entries.
			foreach(Unit u in Units) list.Add(u.ToHash());
			return list;
		}
#endregion
	}
}
