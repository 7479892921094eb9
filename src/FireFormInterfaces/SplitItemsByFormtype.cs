using System.Collections.Generic;
using System.Linq;

namespace FireFormInterfaces
{
	public static class SplitItemsByFormtype {
		/// <summary>
		/// Cuts the list into consecutive chunks of at most size items, in order. For example,
		/// 1200 items at 500 give chunks of 500, 500 and 200.
		/// </summary>
		public static List<List<object>> ChunkBy(List<object> items, int size) {
			return items.Chunk(size).Select(q => q.ToList()).ToList();
		}
	}
}
