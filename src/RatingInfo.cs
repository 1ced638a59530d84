/*
 * Holds a player's name, score and rank. It is built either directly or from a parsed Hashtable,
 * and it is sent over uLink as name and score only.
 */
using System;
using System.Collections;

using Assets.Scripts.CommonServerData;
using uLink;
using Jboy;


    internal class RatingInfo
    {
        public string name;
        public int score;
        public int rank;

        public RatingInfo(string name, int score)
        {
            this.name = name;
            this.score = score;
            this.rank = 0;
        }

        public RatingInfo(Hashtable source)
        {
            // Missing keys leave the field at its default. Numbers are converted through their
            // string form, so both 42 and "42" give 42.
            if (source["name"] != null)
                name = source["name"].ToString();
            if (source["score"] != null)
                score = Convert.ToInt32(source["score"].ToString());
            if (source["rank"] != null)
                rank = Convert.ToInt32(source["rank"].ToString());
        }

        /// <summary>
        /// Rank is not written, and DeSerialize uses the two-argument constructor, so the received
        /// object always has rank 0.
        /// </summary>
        public static void Serialize(uLink.BitStream stream, Object value, params object[] codecOptions)
        {
            RatingInfo src = (RatingInfo)value;
            stream.Write<string>(src.name);
            stream.Write<int>(src.score);
        }

        public static Object DeSerialize(uLink.BitStream stream, params object[] codecOptions)
        {
            string name = stream.Read<string>();
            int score = stream.Read<int>();
            return new RatingInfo(name, score);
        }
    }
