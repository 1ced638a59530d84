/*
 * Holds leaderboard data in three shapes. PlayerRatingInfo is one entry, PlayerRatingList is a set
 * of six entries that each carry a person type, and RatingList holds names with positions plus a
 * login id. Each can be filled from a socket command or from a uLink BitStream, and the two list
 * types register their codec pair with BitStreamCodec.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using uLink;
using Jalvivio.Utils.Sockets;
using Assets.Scripts.CommonServerData.Entries;

    class PlayerRatingInfo
    {
        public string name;
        public int score;
        public int position;
        /// <summary>
        /// Stays -1 unless a Hashtable supplies rank; it is not part of the wire format, so
        /// deserialized entries always have -1.
        /// </summary>
        public int rank = -1;
        public PersonType personType;

        public PlayerRatingInfo(Hashtable source)
        {
            // Every key is optional; numbers arrive as text and go through Convert.ToInt32, which
            // throws FormatException on a non-numeric value.
            if (source["name"] != null)
            {
                name = source["name"].ToString();
            }
            if (source["score"] != null)
            {
                score = Convert.ToInt32(source["score"].ToString());
            }
            if (source["position"] != null)
            {
                position = Convert.ToInt32(source["position"].ToString());
            }
            if (source["personType"] != null)
            {
                personType = (PersonType)Convert.ToInt32(source["personType"].ToString());
            }

            if (source["rank"] != null)
            {
                rank = Convert.ToInt32(source["rank"].ToString());
            }
        }

        public PlayerRatingInfo(string name, int score, int position, PersonType personType)
        {
            this.name = name;
            this.score = score;
            this.position = position;
            this.personType = personType;
        }

        public static void Serialize(BitStream stream, object value, params object[] codecOptions)
        {
            PlayerRatingInfo info = (PlayerRatingInfo)value;
            // Wire order: name, score, position, person type as an int.
            stream.Write<string>(info.name);
            stream.Write<int>(info.score);
            stream.Write<int>(info.position);
            stream.Write<int>((int)info.personType);
        }

        public static object DeSerialize(BitStream stream, params object[] codecOptions)
        {
            string name = stream.Read<string>();
            int score = stream.Read<int>();
            int position = stream.Read<int>();
            PersonType personType = (PersonType)stream.Read<int>();
            return new PlayerRatingInfo(name, score, position, personType);
        }
    }

    class PlayerRatingList
    {
        public List<PlayerRatingInfo> Rating = new List<PlayerRatingInfo>();

        public PlayerRatingList()
        {
        }

        public PlayerRatingList(ISocketCommand command)
        {
            // The count comes first, then score, position and person type per entry; names are
            // left empty, and SetSelfName can fill them.
            for (int count = command.NextAsInteger(), i = 0; i < count; ++i)
            {
                int score = command.NextAsInteger();
                int position = command.NextAsInteger();
                PersonType personType = (PersonType)command.NextAsInteger();
                Rating.Add(new PlayerRatingInfo(string.Empty, score, position, personType));
            }
        }

        public static void RegisterBitStreamCodecs()
        {
            // Registers the pair with uLink's BitStreamCodec so PlayerRatingList values can be
            // written and read; RatingList does the same below.
            BitStreamCodec.Add<PlayerRatingList>(DeSerialize, Serialize);
        }

        public static void Serialize(BitStream stream, object value, params object[] codecOptions)
        {
            PlayerRatingList list = (PlayerRatingList)value;
            // No count is written, and DeSerialize reads exactly six entries back, so a list sent
            // this way has to hold six.
            for (int i = 0; i < list.Rating.Count; ++i)
            {
                PlayerRatingInfo.Serialize(stream, list.Rating[i], codecOptions);
            }
        }

        public static object DeSerialize(BitStream stream, params object[] codecOptions)
        {
            PlayerRatingList list = new PlayerRatingList();
            for (int i = 0; i < 6; ++i)
            {
                list.Rating.Add(PlayerRatingInfo.DeSerialize(stream, codecOptions) as PlayerRatingInfo);
            }
            return list;
        }

        /// <summary>
        /// Gives the first six entries the same name; the list needs at least six entries or the
        /// indexer throws.
        /// </summary>
        internal void SetSelfName(string name)
        {
            for (int i = 0; i < 6; i++)
            {
                this.Rating[i].name = name;
            }
        }
    }

    class RatingList
    {
        public List<RatingInfo> Rating = new List<RatingInfo>();
        public int loginId = -1;

        public RatingList()
        {
        }

        public RatingList(ISocketCommand command)
        {
            // Socket layout: login id, entry count, then a name and a position per entry.
            loginId = command.NextAsInteger();
            for (int count = command.NextAsInteger(), i = 0; i < count; ++i)
            {
                string name = command.NextAsString();
                int position = command.NextAsInteger();
                Rating.Add(new RatingInfo(name, position));
            }
        }

        public static void RegisterBitStreamCodecs()
        {
            BitStreamCodec.Add<RatingList>(DeSerialize, Serialize);
        }

        public static void Serialize(BitStream stream, object value, params object[] codecOptions)
        {
            RatingList list = (RatingList)value;
            // Only the entries go on the wire; loginId is not sent, so a list read by DeSerialize
            // keeps -1.
            stream.Write<int>(list.Rating.Count);
            for (int i = 0; i < list.Rating.Count; ++i)
            {
                RatingInfo.Serialize(stream, list.Rating[i], codecOptions);
            }
        }       

        public static object DeSerialize(BitStream stream, params object[] codecOptions)
        {
            int count = stream.Read<int>();
            RatingList list = new RatingList();
            for (int i = 0; i < count; ++i)
            {
                list.Rating.Add(RatingInfo.DeSerialize(stream, codecOptions) as RatingInfo);
            }
            return list;
        }
    }
