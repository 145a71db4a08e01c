/*
 * Holds one player's game record and converts it to and from a string-keyed dictionary, so it can
 * travel through code that passes plain objects.
 */
using System;
using System.Collections.Generic;

namespace Solvenex
{
    public class GameRecordData
    {
        public string user_unique_id;
        public int record_index;
        public int record_level;
        

        public int gameRound;
        public int photonPlayerId;


        public object GetGameRecordDataObject()
        {
            Dictionary<string, object> data_dict = new Dictionary<string, object>();
            {
                data_dict["user_unique_id"] = user_unique_id;
                data_dict["record_index"] = record_index;
                data_dict["record_level"] = record_level;
                data_dict["gameRound"] = gameRound;
                data_dict["photonPlayerId"] = photonPlayerId;
            }

            return data_dict;
        }

        /// <summary>
        /// Expects a Dictionary&lt;string, object&gt; containing all five keys written by
        /// GetGameRecordDataObject; any other object type or a missing key throws. Convert.ToInt32
        /// accepts any convertible numeric, such as a long produced by a deserializer.
        /// </summary>
        public void SetGameRecordData(object data_obj)
        {
            Dictionary<string, object> data_dict = data_obj as Dictionary<string, object>;
            {
                user_unique_id = Convert.ToString(data_dict["user_unique_id"]);
                record_index = Convert.ToInt32(data_dict["record_index"]);
                record_level = Convert.ToInt32(data_dict["record_level"]);
                gameRound = Convert.ToInt32(data_dict["gameRound"]);
                photonPlayerId = Convert.ToInt32(data_dict["photonPlayerId"]);
            }
        }
    }
}
