/*
 * Inspector holder for test-launch settings. Awake can wipe PlayerPrefs, and Test copies the game
 * type, mode, player count, controller types and per-player save slots into
 * GameSettingMgr.singleton with a fresh random seed for each player. Two reflection helpers look
 * up and assign this class's public fields by position. The remaining methods are editor utilities
 * that write text files under Assets or fetch a page over HTTP.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Reflection;

namespace Solvenex
{
    public class TestGameSetting : MonoBehaviour
    {
        public bool isTest = true;
        public bool isEnableLog = true;
        public GameType gameType;
        public GameMode gameMode;
        public bool isTestRandomPVPMode;
        public bool isTestAllPVPMode;
        public int player_num;
        public List<ControllerType> type_list;
        public bool isClearData;

        public bool isNetworkGame;

        public string file_path = "Assets/Sources/test";

        public string file_name = "TestFile.cs";

        public bool isFocusToSetData = false;

        public List<int> player_record_index;

        public bool isUseCompress;

        public TextAsset text;


        private event Action testA;
        void A()
        {
            Debug.LogWarning("aaa");
        }
        public void B()
        {
            Debug.LogWarning("bbb");
        }

        private void OnEnable()
        {
            Debug.LogWarning("OnEnable TestGameSetting");
        }

        private void Awake()
        {
            // Both flags must be set; this wipes every PlayerPrefs key, including saved progress
            // flags, before any Start runs.
            if(isTest && isClearData)
            {
                PlayerPrefs.DeleteAll();
            }
        }

        /// <summary>
        /// Returns the position of the public field with this exact name; an unknown name also
        /// returns 0, the same as the first field.
        /// </summary>
        public virtual int GetAttributeIndex(string attr_name)
        {
            int index = 0;
            FieldInfo[] fieldInfos = this.GetType().GetFields();
            for (int i = 0; i < fieldInfos.Length; i++)
            {
                if (fieldInfos[i].Name.Equals(attr_name))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        public virtual void SetAttrbuteByIndex(int index, object o)
        {
            // Only the last decimal digit is used, so index 13 sets field 3 and index 10 sets
            // field 0; a result past the field count is ignored.
            int count = index % 10;
            FieldInfo[] fieldInfos = this.GetType().GetFields();
            if (count < fieldInfos.Length)
            {
                fieldInfos[count].SetValue(this, o);
            }
        }

        public void Test()
        {
            GameSettingMgr.singleton.gameType = gameType;
            GameSettingMgr.singleton.gameMode = gameMode;
            GameSettingMgr.singleton.player_num = player_num;
            GameSettingMgr.singleton.type_list = type_list;
            GameSettingMgr.singleton.isTest = isTest;
            GameSettingMgr.singleton.isTestRandomPvPMode = isTestRandomPVPMode;
            GameSettingMgr.singleton.isTestAllPvPMode = isTestAllPVPMode;

            GameSettingMgr.singleton.testGameRecordData_list = new List<GameRecordData>();
            // player_record_index and player_seed_list must each hold at least player_num entries;
            // seeds are assigned into existing slots, not appended.
            for (int i = 0; i < player_num; i++)
            {
                GameRecordData testGameRecordData = new GameRecordData();
                testGameRecordData.record_index = player_record_index[i];
                // Test players get the IDs "1" through player_num.
                testGameRecordData.user_unique_id = (i + 1).ToString();
                // Range(int.MinValue, int.MaxValue) never returns int.MaxValue itself.
                GameSettingMgr.singleton.player_seed_list[i] = UnityEngine.Random.Range(int.MinValue,int.MaxValue);
                GameSettingMgr.singleton.testGameRecordData_list.Add(testGameRecordData);
            }
        }

        /// <summary>
        /// Returns the text between a marker phrase and the next "]" in the fetched page, or an
        /// empty string if anything throws.
        /// </summary>
        private static string GetIP()
        {
            string result = "";
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create("http://www.ip138.com/ips138.asp");
                System.IO.Stream s = req.GetResponse().GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader(s, System.Text.Encoding.Default);
                string all = sr.ReadToEnd(); //读取网站的数据

                // Adding 9 moves past the marker, which is nine characters long.
                int start = all.IndexOf("您的IP地址是：[") + 9;
                int end = all.IndexOf("]", start);
                result = all.Substring(start, end - start);
                sr.Close();
                s.Close();
            }
            catch
            {
                
            }
            return result;
        }

        public void FileWirte()
        {
            string code = "using UnityEngine;\nusing System;\nnamespace Solvenex\n{\npublic class TestFile : MonoBehaviour\n" +
               "{ \n}\n}";

            // CreateText overwrites any existing file; the written class has an empty body.
            System.IO.StreamWriter sw = new System.IO.FileInfo(file_path + "//" + file_name).CreateText();
            sw.WriteLine(code);
            sw.Close();
            sw.Dispose();
        }

        void DeleteAllSpace()
        {
            string code = text.text;
            Debug.LogWarning(code);
            // Only space characters are removed; tabs and line breaks stay.
            code = code.Replace(" ","");
            Debug.LogWarning(code);
            System.IO.StreamWriter sw = new System.IO.FileInfo("Assets/Resources/UI/test.txt").CreateText();
            sw.WriteLine(code);
            sw.Close();
            sw.Dispose();
        }
    }
}
