/*
 * Parses CSV map files into per-cell color values and keeps them in two static pools, chosen by
 * whether the asset key contains "/global/" or "/spring/". Init must run before RandomMapColors,
 * which picks one parsed map at random from the pool that matches GameUtils.UIVersion. Each map is
 * a dictionary from a column-major cell index to the raw CSV cell string.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using com.talrevex.mekuru;
using JumpBall.MasterClientShare;

namespace JumpBall.Master
{
    public class DynamicInfoUtility
    {
        //用来储存：地图上每个点颜色的抽象值
        private static List<Dictionary<int, string>> _initGlobalMapsColors = new List<Dictionary<int, string>>();
        /// <summary>
        /// Read only when GameUtils.UIVersion is "spring"; every other version uses the global
        /// pool.
        /// </summary>
        private static List<Dictionary<int, string>> _initSpringMapsColors = new List<Dictionary<int, string>>();

        private static System.Random _random = new System.Random();

        //根据传入的地图文件信息生成map
        public static void Init(Dictionary<string, TextAsset> mapInfoList)
        {
            foreach (KeyValuePair<string, TextAsset> kvp in mapInfoList)
            {
                string key = kvp.Key;
                TextAsset mapAsset = kvp.Value;

                //如果地图文件不为空
                if (mapAsset.text != null && mapAsset.text.Length > 0)
                {
                    Dictionary<int, string> initColors = new Dictionary<int, string>(ParametersManager.EndlessMapSizeX * ParametersManager.EndlessMapSizeY);

                    //读取地图文件
                    string csvInfo = mapAsset.text;
                    // Blank lines are dropped, so row y is the y-th non-empty line; a file with
                    // fewer than EndlessMapSizeY rows, or a row with fewer than EndlessMapSizeX
                    // cells, throws IndexOutOfRangeException.
                    string[] csvSplitLines = csvInfo.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                    for (int y = 0; y < ParametersManager.EndlessMapSizeY; y++)
                    {
                        //从上往下读
                        string csvSplitColumns = csvSplitLines[y];
                        // Splits only on commas followed by an even number of quotes, so a quoted
                        // cell that contains commas stays whole; the quote characters stay in the
                        // value.
                        Regex CSVParser = new Regex(",(?=(?:[^\"]*\"[^\"]*\")*(?![^\"]*\"))");
                        string[] sValueList = CSVParser.Split(csvSplitColumns);

                        for (int x = 0; x < ParametersManager.EndlessMapSizeX; x++)
                        {
                            //从左往右读
                            string value = sValueList[x];

                            //重新排列存储方式：第一行第一列在最左上角
                            int key2 = x * ParametersManager.EndlessMapSizeY + ParametersManager.EndlessMapSizeY - y - 1;
                            // The key is x * SizeY + (SizeY - 1 - y), so each column is contiguous
                            // and the first CSV line gets the highest y. E.g. with SizeY 10, cell
                            // x = 2 gets key 29 on the first line and key 20 on the tenth.
                            initColors[key2] = value;
                        }
                    }

                    // A key that contains neither marker is parsed but kept in neither pool.
                    if (key.Contains("/global/"))
                    {
                        _initGlobalMapsColors.Add(initColors);
                    }
                    else if(key.Contains("/spring/"))
                    {
                        _initSpringMapsColors.Add(initColors);
                    }
                }
            }
        }

        //随机返回其中一个地图的颜色配置
        public static Dictionary<int, string> RandomMapColors()
        {
            // An empty pool makes Next(0, 0) return 0, and indexing the empty list then throws.
            if(GameUtils.UIVersion == "spring")
            {
                return _initSpringMapsColors[_random.Next(0, _initSpringMapsColors.Count)];
            }
            
            return _initGlobalMapsColors[_random.Next(0, _initGlobalMapsColors.Count)];
        }
    }
}
