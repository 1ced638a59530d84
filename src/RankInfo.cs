	/*
	 * Holds an id, a rank and a star count, and converts them to and from a uLink bit stream as
	 * three ints in the same order on both sides.
	 */
	using System;

    using Assets.Scripts.CommonServerData;
    using uLink;
    
    class RankInfo
    {
		public int Id = -1;
		public int Rank = -1;
		public int Stars = -1;

		public RankInfo(int id, int rank, int stars)
		{
			Id = id;
			Rank = rank;
			Stars = stars;
		}

		public static void Serialize(uLink.BitStream stream, Object value, params object[] codecOptions)
		{
			RankInfo src = (RankInfo)value;
			stream.Write<int>(src.Id);
			stream.Write<int>(src.Rank);
			stream.Write<int>(src.Stars);
		}

		public static Object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
		{
			// Fields must be read in the exact order Serialize writes them.
			int id = stream.Read<int>();
			int rank = stream.Read<int>();
			int stars = stream.Read<int>();
			return new RankInfo(id, rank, stars);
		}
    }
