/*
 * Converts 2D and 3D points, polylines and polygons to and from well-known binary byte arrays.
 * Each layout starts with a byte-order flag at offset 0 and a 4-byte type code at offset 1. Points
 * put their coordinates from offset 5; lines and polygons put a 4-byte count at offset 5 and their
 * data from offset 9. Readers take the byte order from the flag and decode through
 * EndianAwareBitConverter, while writers use BitConverter in the machine's own order and record
 * that order with GetEndianByte, so one machine can read a blob written on another. Each 3D type
 * code is its 2D code plus 1000.
 */
using System.IO;
using SELVEREN.Common;
using System;

namespace SELVEREN.GIS.Geometry
{
    public static class WkbFactory
    {
        /// <summary>
        /// Reads a 2D line: a 9-byte header followed by 16 bytes per vertex (X then Y as doubles),
        /// so vertex i starts at 9 + 16i.
        /// </summary>
        public static Polyline2D GetLine2DFromWkb(byte[] wkb)
        {
            if (wkb == null)
                throw new ArgumentNullException("wkb");

            // Only a flag of 0 selects big-endian; any other byte value is read as little-endian.
            var endian = (wkb[0] == 0 ? Endianness.BigEndian : Endianness.LittleEndian);

            int type = EndianAwareBitConverter.ToInt32(wkb, 1, endian);

            // Accepts only type 2, the code that GetWkbFromLine2D writes.
            if (type != 2)
                throw new InvalidOperationException("The well-known binary representation is not a 2D point.");

            var numPoints = EndianAwareBitConverter.ToUInt32(wkb, 5, endian);

            // Integer division gives how many whole 16-byte vertices fit after the header. For
            // example, a 41-byte array allows at most (41 - 9) / 16 = 2 vertices, so a count of 3
            // is rejected before any vertex is read. Trailing bytes beyond the vertices are
            // ignored.
            if (numPoints > (wkb.Length - 9) / 16)
                throw new ArgumentException("The well-known binary representation is not the right length for the number of points.", "wkb");

            var vertices = new Point2D[numPoints];

            for (var i = 0; i < numPoints; i++)
            {
                // For example, vertex 2 starts at 9 + 2 * 16 = 41, with its Y value at 49.
                var beginIndex = 9 + i*16;
                var x = EndianAwareBitConverter.ToDouble(wkb, beginIndex, endian);
                var y = EndianAwareBitConverter.ToDouble(wkb, beginIndex + 8, endian);

                vertices[i] = new Point2D(x, y);
            }

            /*
             * 1	ENDIANESS	Bytes [0]
             * 2	WkbType    Bytes [1:5]
             * 3	uint       Bytes [5:9]
             * 4	Point[]    9
             */

            return new Polyline2D(vertices);
        }

        /// <summary>
        /// 3D counterpart of GetLine2DFromWkb: it accepts type 1002, as written by
        /// GetWkbFromLine3D, and reads 24-byte vertices of X, Y and Z.
        /// </summary>
        public static Polyline3D GetLine3DFromWkb(byte[] wkb)
        {
            if (wkb == null)
                throw new ArgumentNullException("wkb");

            var endian = (wkb[0] == 0 ? Endianness.BigEndian : Endianness.LittleEndian);

            int type = EndianAwareBitConverter.ToInt32(wkb, 1, endian);

            if (type != 1002)
                throw new InvalidOperationException("The well-known binary representation is not a 2D point.");

            var numPoints = EndianAwareBitConverter.ToUInt32(wkb, 5, endian);

            // For example, an 81-byte array holds at most (81 - 9) / 24 = 3 vertices.
            if (numPoints > (wkb.Length - 9) / 24)
                throw new ArgumentException("The well-known binary representation is not the right length for the number of points.", "wkb");

            var vertices = new Point3D[numPoints];
            
            for (var i = 0; i < numPoints; i++)
            {
                var beginIndex = 9 + i * 24;
                var x = EndianAwareBitConverter.ToDouble(wkb, beginIndex, endian);
                var y = EndianAwareBitConverter.ToDouble(wkb, beginIndex + 8, endian);
                var z = EndianAwareBitConverter.ToDouble(wkb, beginIndex + 16, endian);

                vertices[i] = new Point3D(x, y, z);
            }

            /*
             * 1	ENDIANESS	Bytes [0]
             * 2	WkbType    Bytes [1:5]
             * 3	uint       Bytes [5:9]
             * 4	Point[]    9
             */

            return new Polyline3D(vertices);
        }

        /// <summary>
        /// A point has no count field, so the array must be exactly 21 bytes: the flag, the type
        /// and two doubles. The length is checked before wkb[0] is read, so an empty array gets an
        /// ArgumentException.
        /// </summary>
        public static Point2D GetPoint2DFromWkb(byte[] wkb)
        {
            if (wkb == null)
                throw new ArgumentNullException("wkb");

            if (wkb.Length != (1 + 4 + 2 * 8))
                throw new ArgumentException("The well-known binary representation is not the right length for a 2D point.");

            var endian = (wkb[0] == 0 ? Endianness.BigEndian : Endianness.LittleEndian);

            int type = EndianAwareBitConverter.ToInt32(wkb, 1, endian);

            // Only type 1 is accepted, the code that GetWkbFromPoint2D writes.
            if (type != 1)
                throw new InvalidOperationException("The well-known binary representation is not a 2D point.");

            double x = EndianAwareBitConverter.ToDouble(wkb, 5, endian);
            double y = EndianAwareBitConverter.ToDouble(wkb, 13, endian);

            /*
             * 1	ENDIANESS	Bytes [0]
             * 2	WkbType    Bytes [1:5]
             * 3	X          Bytes [5:13]
             * 4	Y          Bytes [13:21]
             */

            return new Point2D(x, y);
        }

        /// <summary>
        /// Same as GetPoint2DFromWkb, but requires exactly 29 bytes and type 1001 and reads a third
        /// double at offset 21.
        /// </summary>
        public static Point3D GetPoint3DFromWkb(byte[] wkb)
        {
            if (wkb == null)
                throw new ArgumentNullException("wkb");

            if (wkb.Length != (1 + 4 + 3 * 8))
                throw new ArgumentException("The well-known binary representation is not the right length for a 3D point.");

            var endian = (wkb[0] == 0 ? Endianness.BigEndian : Endianness.LittleEndian);

            int type = EndianAwareBitConverter.ToInt32(wkb, 1, endian);

            if (type != 1001)
                throw new InvalidOperationException("The well-known binary representation is not a 3D point.");

            double x = EndianAwareBitConverter.ToDouble(wkb, 5, endian);
            double y = EndianAwareBitConverter.ToDouble(wkb, 13, endian);
            double z = EndianAwareBitConverter.ToDouble(wkb, 21, endian);

            /*
             * 1	ENDIANESS	Bytes [0]
             * 2	WkbType    Bytes [1:5]
             * 3	X          Bytes [5:13]
             * 4	Y          Bytes [13:21]
             * 5    Z          Bytes [21:29]
             */

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Reads a polygon as a ring count followed, for each ring, by that ring's own 4-byte point
        /// count and its 16-byte vertices. The running index moves forward through the array, so
        /// each ring starts exactly where the previous one ended.
        /// </summary>
        public static Polygon2D GetPolygon2DFromWkb(byte[] wkb)
        {
            if (wkb == null)
                throw new ArgumentNullException("wkb");

            // Checked before the flag is read, so an empty array gets an ArgumentException here
            // rather than failing on wkb[0].
            if (wkb.Length == 0)
                throw new ArgumentException("The well-known byte array cannot be empty.", "wkb");

            var endian = (wkb[0] == 0 ? Endianness.BigEndian : Endianness.LittleEndian);

            int type = EndianAwareBitConverter.ToInt32(wkb, 1, endian);

            // Only type 3 is accepted, the code that GetWkbFromPolygon2D writes.
            if (type != 3)
                throw new InvalidOperationException("The well-known binary representation is not a 2D polygon.");

            var numRings = EndianAwareBitConverter.ToUInt32(wkb, 5, endian);

            var rings = new System.Collections.Generic.List<System.Collections.Generic.IList<Point2D>>();

            /*
             * 1	ENDIANESS	Bytes [0]
             * 2	WkbType     Bytes [1:5]
             * 3	numRings    Bytes [5:9]
             * 4	numPoints   Bytes [9:13]
             * 5    Point[0]    Bytes [i:i+16] where 13 <= i
             * 5    ...
             * 5    Point[N]    Bytes [j:j+16] where j + 16 = length of vertex data
             * 6    numPoints   Bytes [k:k+4] where k is max(j+16)
             * 7    Point[0]    Bytes [l:l+16] where l is max(k+4)
             * 7    ...
             * 7    Point[N]    Bytes [m:m+16] where m + 16 = length of vertex data
             * 8    Etc.
             */

            int index = 9; // Index in far left column above.
            for (var j = 0; j < numRings; j++)
            {
                var ring = new System.Collections.Generic.List<Point2D>();
                // In the default unchecked context, casting a count above int.MaxValue to int
                // gives a negative number, which the numPoints < 0 test below rejects.
                var numPoints = (int) EndianAwareBitConverter.ToUInt32(wkb, index, endian);
                index += 4;
                // The bound uses only the bytes left after this ring's count. For example, with a
                // 100-byte array and index 13, at most (100 - 13) / 16 = 5 points fit.
                if (numPoints < 0 || numPoints > (wkb.Length - index) / 16)
                    throw new ArgumentException("The well-known binary representation is not the right length for the number of points.", "wkb");
                for (var i = 0; i < numPoints; i++)
                {
                    double x = EndianAwareBitConverter.ToDouble(wkb, index, endian);
                    index += 8;
                    double y = EndianAwareBitConverter.ToDouble(wkb, index, endian);
                    index += 8;
                    var p = new Point2D(x, y);
                    ring.Add(p);
                }
                rings.Add(ring);
            }

            return new Polygon2D(rings);
        }

        /// <summary>
        /// 3D counterpart of GetPolygon2DFromWkb: it accepts type 1003 and reads 24-byte vertices,
        /// walking the same running index ring by ring.
        /// </summary>
        public static Polygon3D GetPolygon3DFromWkb(byte[] wkb)
        {
            if (wkb == null)
                throw new ArgumentNullException("wkb");

            var endian = (wkb[0] == 0 ? Endianness.BigEndian : Endianness.LittleEndian);

            int type = EndianAwareBitConverter.ToInt32(wkb, 1, endian);

            if (type != 1003)
                throw new InvalidOperationException("The well-known binary representation is not a 3D polygon.");

            var numRings = EndianAwareBitConverter.ToUInt32(wkb, 5, endian);

            var rings = new System.Collections.Generic.List<System.Collections.Generic.IList<Point3D>>();

            /*
             * 1	ENDIANESS	Bytes [0]
             * 2	WkbType     Bytes [1:5]
             * 3	numRings    Bytes [5:9]
             * 4	numPoints   Bytes [9:13]
             * 5    Point[0]    Bytes [i:i+24] where 13 <= i
             * 5    ...
             * 5    Point[N]    Bytes [j:j+24] where j + 24 = length of vertex data
             * 6    numPoints   Bytes [k:k+4] where k is max(j+24)
             * 7    Point[0]    Bytes [l:l+24] where l is max(k+4)
             * 7    ...
             * 7    Point[N]    Bytes [m:m+24] where m + 24 = length of vertex data
             * 8    Etc.
             */

            int index = 9; // Index in far left column above.
            for (var j = 0; j < numRings; j++)
            {
                var ring = new System.Collections.Generic.List<Point3D>();
                var numPoints = (int)EndianAwareBitConverter.ToUInt32(wkb, index, endian);
                index += 4;
                // For example, with 200 bytes and index 13, at most (200 - 13) / 24 = 7 points fit
                // in this ring.
                if (numPoints < 0 || numPoints > (wkb.Length - index) / 24)
                    throw new ArgumentException("The well-known binary representation is not the right length for the number of points.", "wkb");
                for (var i = 0; i < numPoints; i++)
                {
                    double x = EndianAwareBitConverter.ToDouble(wkb, index, endian);
                    index += 8;
                    double y = EndianAwareBitConverter.ToDouble(wkb, index, endian);
                    index += 8;
                    double z = EndianAwareBitConverter.ToDouble(wkb, index, endian);
                    index += 8;
                    var p = new Point3D(x, y, z);
                    ring.Add(p);
                }
                rings.Add(ring);
            }

            return new Polygon3D(rings);
        }

        /// <summary>
        /// Allocates 9 + 16n bytes (3 points give 57) and writes the header and then each vertex at
        /// 9 + 16i, the same offsets that GetLine2DFromWkb reads.
        /// </summary>
        public static byte[] GetWkbFromLine2D(Polyline2D polyline2D)
        {
            var numPoints = (uint) polyline2D.Points.Count;
            int lengthOfWkb = 1 + 4 + 4 + 16 * (int) numPoints; // length

            var wkb = new byte[lengthOfWkb]; // alloc
            wkb[0] = GetEndianByte(); // {1=littleendian,0=bigendian} 
            // The code is written as four unsigned bytes; the reader reads those bytes as an int,
            // which gives the same number for these small codes.
            System.BitConverter.GetBytes(2U).CopyTo(wkb, 1);
            System.BitConverter.GetBytes(numPoints).CopyTo(wkb, 5);

            for (var i = 0; i < numPoints; i++)
            {
                var point = polyline2D.Points[i];
                var beginIndex = 9 + i*16;
                System.BitConverter.GetBytes(point.X).CopyTo(wkb, beginIndex);
                System.BitConverter.GetBytes(point.Y).CopyTo(wkb, beginIndex + 8);
            }

            return wkb;
        }

        /// <summary>
        /// 3D counterpart of GetWkbFromLine2D: it writes type 1002 and 24 bytes per vertex, so 3
        /// points give 9 + 72 = 81 bytes.
        /// </summary>
        public static byte[] GetWkbFromLine3D(Polyline3D polyline3D)
        {
            var numPoints = (uint)polyline3D.Points.Count;
            int lengthOfWkb = 1 + 4 + 4 + 24 * (int)numPoints; // length

            var wkb = new byte[lengthOfWkb]; // alloc
            wkb[0] = GetEndianByte(); // {1=littleendian,0=bigendian} 
            System.BitConverter.GetBytes(1002U).CopyTo(wkb, 1);
            System.BitConverter.GetBytes(numPoints).CopyTo(wkb, 5);

            for (var i = 0; i < numPoints; i++)
            {
                var point = polyline3D.Points[i];
                var beginIndex = 9 + i * 24;
                System.BitConverter.GetBytes(point.X).CopyTo(wkb, beginIndex);
                System.BitConverter.GetBytes(point.Y).CopyTo(wkb, beginIndex + 8);
                System.BitConverter.GetBytes(point.Z).CopyTo(wkb, beginIndex + 16);
            }

            return wkb;
        }

        /// <summary>
        /// Writes the fixed 21-byte point layout: flag, type 1, then X at offset 5 and Y at offset
        /// 13.
        /// </summary>
        public static byte[] GetWkbFromPoint2D(Point2D point2D)
        {
            var wkb = new byte[1 + 4 + 2 * 8]; // alloc
            wkb[0] = GetEndianByte(); // {1=littleendian,0=bigendian} 
            System.BitConverter.GetBytes(1U).CopyTo(wkb, 1);
            System.BitConverter.GetBytes(point2D.X).CopyTo(wkb, 5);
            System.BitConverter.GetBytes(point2D.Y).CopyTo(wkb, 13);
            return wkb;
        }

        /// <summary>
        /// Writes the fixed 29-byte layout with type 1001 and Z at offset 21.
        /// </summary>
        public static byte[] GetWkbFromPoint3D(Point3D point3D)
        {
            var wkb = new byte[1 + 4 + 3 * 8]; // alloc
            wkb[0] = GetEndianByte(); // {1=littleendian,0=bigendian} 
            System.BitConverter.GetBytes(1001U).CopyTo(wkb, 1);
            System.BitConverter.GetBytes(point3D.X).CopyTo(wkb, 5);
            System.BitConverter.GetBytes(point3D.Y).CopyTo(wkb, 13);
            System.BitConverter.GetBytes(point3D.Z).CopyTo(wkb, 21);
            return wkb;
        }

        /// <summary>
        /// The first pass over the rings sizes the buffer: 9 header bytes plus, for each ring, 4
        /// bytes for its count and 16 bytes per point. One 5-point ring gives 9 + 4 + 80 = 93. The
        /// second pass fills the buffer with a running index.
        /// </summary>
        public static byte[] GetWkbFromPolygon2D(Polygon2D polygon2D)
        {
            var numRings = (uint) polygon2D.Rings.Count;

            var sizeNeeded = 1 + 4 + 4; // Endian, WkbType, numRings
            for (var i = 0; i < numRings; i++)
            {
                sizeNeeded += (4 + polygon2D.Rings[i].Count*2*8);
            }

            var wkb = new byte[sizeNeeded]; // alloc
            wkb[0] = GetEndianByte(); // {1=littleendian,0=bigendian} 
            System.BitConverter.GetBytes(3U).CopyTo(wkb, 1);
            System.BitConverter.GetBytes(numRings).CopyTo(wkb, 5);

            /*
             * 1	ENDIANESS	Bytes [0]
             * 2	WkbType     Bytes [1:5]
             * 3	numRings    Bytes [5:9]
             * 4	numPoints   Bytes [9:13]
             * 5    Point[0]    Bytes [i:i+16] where 13 <= i
             * 5    ...
             * 5    Point[N]    Bytes [j:j+16] where j + 16 = length of vertex data
             * 6    numPoints   Bytes [k:k+4] where k is max(j+16)
             * 7    Point[0]    Bytes [l:l+16] where l is max(k+4)
             * 7    ...
             * 7    Point[N]    Bytes [m:m+16] where m + 16 = length of vertex data
             * 8    Etc.
             */

            int index = 9; // ref. far left column above.

            // Visits the rings in the same order as the sizing loop, so the bytes written add up
            // to exactly sizeNeeded.
            for (var i = 0; i < numRings; i++)
            {
                // numPoints
                var ring = polygon2D.Rings[i];
                var numPoints = (uint) ring.Count;
                System.BitConverter.GetBytes(numPoints).CopyTo(wkb, index);
                index += 4;

                //Point[]
                for (var j = 0; j < numPoints; j++)
                {
                    var point = ring[j];
                    System.BitConverter.GetBytes(point.X).CopyTo(wkb, index);
                    index += 8;
                    System.BitConverter.GetBytes(point.Y).CopyTo(wkb, index);
                    index += 8;
                }
            }

            return wkb;
        }

        /// <summary>
        /// Uses the same layout as GetWkbFromPolygon2D with 24-byte vertices, but writes through a
        /// BinaryWriter on a MemoryStream. Here sizeNeeded only sets the stream's starting
        /// capacity, and ToArray returns exactly the bytes that were written.
        /// </summary>
        public static byte[] GetWkbFromPolygon3D(Polygon3D polygon3D)
        {
            var numRings = (uint)polygon3D.Rings.Count;

            var sizeNeeded = 1 + 4 + 4; // Endian, WkbType, numRings
            for (var i = 0; i < numRings; i++)
            {
                sizeNeeded += (4 + polygon3D.Rings[i].Count * 3 * 8);
            }

            using (var stream = new System.IO.MemoryStream(sizeNeeded))
            using (var writer = new BinaryWriter(stream))
            {
                // Write(byte) writes a single byte, which keeps the flag at offset 0.
                writer.Write(GetEndianByte());
                // The BitConverter byte arrays are written rather than the uint itself because
                // BinaryWriter.Write(uint) always writes little-endian, while these bytes are in
                // machine order, the order the flag records.
                writer.Write(System.BitConverter.GetBytes(1003U));
                writer.Write(System.BitConverter.GetBytes(numRings));

                /*
                 * 1	ENDIANESS	Bytes [0]
                 * 2	WkbType     Bytes [1:5]
                 * 3	numRings    Bytes [5:9]
                 * 4	numPoints   Bytes [9:13]
                 * 5    Point[0]    Bytes [i:i+24] where 13 <= i
                 * 5    ...
                 * 5    Point[N]    Bytes [j:j+24] where j + 24 = length of vertex data
                 * 6    numPoints   Bytes [k:k+4] where k is max(j+24)
                 * 7    Point[0]    Bytes [l:l+24] where l is max(k+4)
                 * 7    ...
                 * 7    Point[N]    Bytes [m:m+24] where m + 24 = length of vertex data
                 * 8    Etc.
                 */


                for (var i = 0; i < numRings; i++)
                {
                    // numPoints
                    var ring = polygon3D.Rings[i];
                    var numPoints = (uint)ring.Count;
                    writer.Write(System.BitConverter.GetBytes(numPoints));

                    //Point[]
                    for (var j = 0; j < numPoints; j++)
                    {
                        var point = ring[j];
                        writer.Write(System.BitConverter.GetBytes(point.X));
                        writer.Write(System.BitConverter.GetBytes(point.Y));
                        writer.Write(System.BitConverter.GetBytes(point.Z));
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Returns 1 on a little-endian machine and 0 otherwise, matching the flag values that the
        /// readers interpret.
        /// </summary>
        static byte GetEndianByte()
        {
            if (System.BitConverter.IsLittleEndian)
            {
                return 1;
            }
            return 0;
        }
    }
}
