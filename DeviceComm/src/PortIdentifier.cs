using System;

namespace DeviceComm
{
	public class PortIdentifier : IEquatable<PortIdentifier>
	{
		public required string VendorId { get; set; }
		public required string ProductId { get; set; }

		public bool Equals(PortIdentifier? other)
		{
			if (other == null)
			{
				return false;
			}

			return VendorId == other.VendorId && ProductId == other.ProductId;
		}

		public override bool Equals(object? obj) => Equals(obj as PortIdentifier);

		/// <summary>
		/// Hashes only VendorId, which equal instances share; don't change VendorId while the
		/// instance is a hash key.
		/// </summary>
		public override int GetHashCode() => VendorId.GetHashCode();

		public static bool operator ==(PortIdentifier? left, PortIdentifier? right)
		{
			if (left is null)
			{
				return right is null;
			}

			return left.Equals(right);
		}

		public static bool operator !=(PortIdentifier? left, PortIdentifier? right) => !(left == right);
	}
}
