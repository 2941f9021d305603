/*
 * Packs a position's x and z into three bytes of twelve bits each. The grid is square, sized by
 * the larger map side plus four, and centred on the origin. The y value is dropped and decodes as
 * zero.
 */
using UnityEngine;
namespace JumpBall.MasterClientShare
{
    public class PositionBitsConverter
    {
        private float precision;
        private float halfBiggerSize;

        public PositionBitsConverter(int x, int y)
        {
            int biggerSize = x > y ? x : y;
            biggerSize += 4;//增加一圈边界
            // A 40 by 15 map gives 44 units and cells of 44/4096 ≈ 0.0107, so x = 0 encodes as
            // 22/0.0107 = 2048.
            precision = biggerSize / 4096f;
            halfBiggerSize = biggerSize / 2f;
        }

        public byte[] Vector3ToBytes(Vector3 position)
        {
            position.x += halfBiggerSize;
            position.z += halfBiggerSize;
            uint xValue = (uint)Mathf.FloorToInt(position.x / precision);
            if(xValue > 4095)
            {
                xValue = 4095;
            }
            uint zValue = (uint)Mathf.FloorToInt(position.z / precision);
            if(zValue > 4095)
            {
                zValue = 4095;
            }

            // Byte a holds x's top eight bits, byte b holds x's low four then z's top four, and
            // byte c holds z's low eight.
            byte a = (byte)(xValue >> 4);
            byte b = (byte)(((xValue & 0x0F) << 4) | (zValue >> 8));
            byte c = (byte)zValue;
            return new byte[] { a, b, c};
        }
        public Vector3 BytesToVector3(byte[] bytes)
        {
            int xValue = (bytes[0] << 4) + (((int)(bytes[1] & 0xF0)) >> 4);
            int zValue = (((int)(bytes[1] & 0x0F)) << 8) + bytes[2];
            Vector3 pos = Vector3.zero;
            pos.x = xValue * precision - halfBiggerSize;
            pos.z = zValue * precision - halfBiggerSize;
            return pos;
        }
    }
}
