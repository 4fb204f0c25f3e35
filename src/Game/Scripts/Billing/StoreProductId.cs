/*
 * Wraps an optional ProductId. The default value is None, and a ProductId converts implicitly into
 * a set one. Equality, hashing and text all follow the inner nullable.
 */
using System;

namespace Billing
{
	/// <summary>
	/// The store product that a shop product is bought with, or none when it is bought with the game's currencies.
	/// </summary>
	public struct StoreProductId : IEquatable<StoreProductId>
	{
		public static readonly StoreProductId None = new StoreProductId();

		private readonly ProductId? id;

		public StoreProductId(ProductId id)
		{
			this.id = id;
		}

		public ProductId Id
		{
			// Throws InvalidOperationException on None, so check IsNone first.
			get { return id.Value; }
		}

		public bool IsNone
		{
			get { return !id.HasValue; }
		}

		public static StoreProductId Parse(string s)
		{
			ProductId result;
			// Null, empty or unknown names give None. Enum.TryParse also accepts numeric strings,
			// so "3" yields the ProductId with value 3 even if no member has it.
			if (string.IsNullOrEmpty(s) || !Enum.TryParse(s, out result))
			{
				return None;
			}
			return new StoreProductId(result);
		}

		public static implicit operator StoreProductId(ProductId id)
		{
			return new StoreProductId(id);
		}

		public static bool operator ==(StoreProductId a, StoreProductId b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(StoreProductId a, StoreProductId b)
		{
			return !a.Equals(b);
		}

		public bool Equals(StoreProductId other)
		{
			// Two Nones are equal, and None never equals a set id.
			return id == other.id;
		}

		public override bool Equals(object obj)
		{
			return obj is StoreProductId && Equals((StoreProductId)obj);
		}

		public override int GetHashCode()
		{
			return id.GetHashCode();
		}

		public override string ToString()
		{
			return IsNone ? "None" : id.Value.ToString();
		}
	}
}
