/*
 * Produces a string of randomly chosen characters by building one two-byte GB2312 code per
 * character and decoding each code on its own. CreateRegionCode picks four hex digits per code
 * from fixed ranges, so every first byte falls in 0xB0–0xD6 and every second byte in 0xA1–0xFE.
 * GetRandomChinese then decodes the codes in order and concatenates them.
 */
using System;
using System.Linq;
using System.Text;

namespace EldaRo.ToolCommon.StringModel
{
    public static class RandomChinese
    {
        /// <summary>
        /// 得到随机汉字字符串
        /// </summary>
        /// <param name="strLength">随机字符串长度</param>
        /// <returns>随机汉字字符串</returns>
        public static string GetRandomChinese(this int strLength)
        {
            Encoding gb = Encoding.GetEncoding("gb2312");
            //调用函数产生汉字代码放到字符串数组gbArray里
            object[] gbArray = CreateRegionCode(strLength);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < strLength; i++)
            {
                // Each element is already a byte[], so ChangeType returns it unchanged, and the
                // two-byte pair is decoded with GB2312.
                string str = gb.GetString((byte[])Convert.ChangeType(gbArray[i], typeof(byte[])));
                sb.Append(str);
            }
            return sb.ToString();
        }

        //产生随机汉字
        private static object[] CreateRegionCode(int strLength)
        {
            string[] rBase = new String[16] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "a", "b", "c", "d", "e", "f" };
            Random rnd = new Random();

            //定义一个字符串数组储存汉字编码的组成元素
            object[] bytes = new object[strLength];
            //每循环一次产生一个含两个元素的十六进制字节数组，并将其放入bytes数组中
            for (int i = 0; i < strLength; i++)
            {
                // Next's upper bound is exclusive, so the first digit is b, c or d.
                int r1 = rnd.Next(11, 14); //为区位码第一位赋值11～13中随机一个整数 
                string str_r1 = rBase[r1].Trim();

                // Seeds the next generator from the digit just drawn times the low 32 bits of the
                // current tick count, plus the position; the same is done after each later digit.
                rnd = new Random(r1 * unchecked((int)DateTime.Now.Ticks) + i);//更换随机数发生器的种子避免产生重复值

                int r2;
                // When the first digit is d, the second is kept to 0–6, so the first byte never
                // goes past 0xD6; after b or c any second digit is allowed.
                if (r1 == 13)
                {
                    r2 = rnd.Next(0, 7); //收尾的两个元素作特殊处理以保证取到的汉字在有效汉字编码范围内 
                }
                else
                {
                    r2 = rnd.Next(0, 16);  //为区位码第二位赋值0～15中随机16个数
                }
                string str_r2 = rBase[r2].Trim();

                rnd = new Random(r2 * unchecked((int)DateTime.Now.Ticks) + i);

                int r3 = rnd.Next(10, 16);//为区位码第三位赋值10～15中随机6个数
                string str_r3 = rBase[r3].Trim();

                rnd = new Random(r3 * unchecked((int)DateTime.Now.Ticks) + i);

                // The fourth digit avoids 0 after a and f after f, so the second byte stays within
                // 0xA1–0xFE.
                int r4;
                if (r3 == 10)
                {
                    r4 = rnd.Next(1, 16); //为区位码第四位赋值1～15中随机15个数，使得到的编码在有效编码范围内
                }
                else if (r3 == 15)
                {
                    r4 = rnd.Next(0, 15);
                }
                else
                {
                    r4 = rnd.Next(0, 16);
                }

                string str_r4 = rBase[r4].Trim();
                //将生成的四个随机数拼接为一个完整的汉字编码的四位十六进制字符串
                byte byte1 = Convert.ToByte(str_r1 + str_r2, 16); //将编码的前两位由十六进制转换为一个十进制的字节值 
                byte byte2 = Convert.ToByte(str_r3 + str_r4, 16);//将编码的后两位由十六进制转换为一个十进制的字节值
                byte[] str_r = new byte[] { byte1, byte2 };
                bytes.SetValue(str_r, i);
            }
            return bytes;
        }
    }
}
