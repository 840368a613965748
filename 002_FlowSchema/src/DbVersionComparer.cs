/*
 * Equality and hashing for IDbVersion rest only on DbVersionGuid, so distinct objects with the
 * same Guid count as one version; two nulls are equal and a null hashes to 0.
 */
using System;
using System.Collections.Generic;

namespace Flow.Schema
{
	public class DbVersionComparer : IEqualityComparer<IDbVersion>
	{
		#region IEqualityComparer<DbVersion> Members

		public bool Equals(IDbVersion x, IDbVersion y)
		{
			if (Object.ReferenceEquals(x, y))
			{
				return true;
			}

			if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
			{
				return false;
			}

			return x.DbVersionGuid == y.DbVersionGuid;
		}

		public int GetHashCode(IDbVersion item)
		{
			if (Object.ReferenceEquals(item, null))
			{
				return 0;
			}

			return item.DbVersionGuid.GetHashCode();
		}

		#endregion
	}
}
