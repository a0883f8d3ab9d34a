using System;
using System.IO;
using System.Collections.Generic;

namespace ASFBufferFix
{
	/// <summary>
	/// Parsing happens in the constructor. FixBufferSizes later reopens the file by path for
	/// writing. The stored offsets are absolute from the start of the file, so the file must not
	/// change between the two steps.
	/// </summary>
	internal class ASFParse
	{
		/// <summary>
		/// The string path to the ASF file.
		/// </summary>
		private string _path;

		/// <summary>
		/// The FileStream object to the ASF file.
		/// </summary>
		private FileStream _fs;

		/// <summary>
		/// The BinaryReader object to the ASF file.
		/// </summary>
		private BinaryReader _br;

		/// <summary>
		/// A dictionary of known ASF GUIDS, keys are GUID type objects, values are their string description.
		/// </summary>
		private Dictionary<Guid, string> _guidToName;

		/// <summary>
		/// A dictionary of known ASF GUIDS, keys are their string description, values are their GUID type object.
		/// </summary>
		private Dictionary<string, Guid> _guidByName;

		/// <summary>
		/// A list of data offsets to the start of Extended Stream Properties objects.
		/// </summary>
		private List<long> _extendedStreamPropertiesDataOffsets;

		/// <summary>
		/// Constructs an ASFParse object for the specified file.
		/// </summary>
		/// <param name="path">The path to the ASF file.</param>
		public ASFParse(string path)
		{
			// fill in our GUID info
			InitGuids();

			_path = path;

			// open up shop
			_fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
			_br = new BinaryReader(_fs);

			_extendedStreamPropertiesDataOffsets = new List<long>();

			// The reader and stream are closed even when parsing throws, so the file is not left
			// locked for the write pass.
			try
			{
				// parse the file
				ParseMain(_fs.Length, 0);
			}
			finally
			{
				// close up shop
				_br.Close();
				_fs.Close();
			}
		}

		/// <summary>
		/// Correct the buffer size in all Extended Stream Properties objects.
		/// </summary>
		/// <returns>the number of objects patched.</returns>
		public int FixBufferSizes()
		{
			// we're going to need to write out the file contents
			FileStream fs = new FileStream(_path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
			BinaryWriter bw = new BinaryWriter(fs);

			// seek to each stored Extended Stream Properties descriptor and fix their buffer sizes
			foreach (long offset in _extendedStreamPropertiesDataOffsets)
			{
				bw.BaseStream.Seek(offset, SeekOrigin.Begin);
				// Offsets are relative to the object's data, just after its 24-byte header. The 20
				// skipped bytes are two 8-byte times plus a 4-byte bitrate, so Buffer Size sits at
				// data bytes 20 to 23.
				bw.Seek(20, SeekOrigin.Current); // Start Time + End Time + Data Bitrate
				bw.Write((uint)4000); // Buffer Size
				// After the Buffer Size write the position is 24. Skipping 8 more puts Alternate
				// Buffer Size at bytes 32 to 35.
				bw.Seek(8, SeekOrigin.Current); // Initial Buffer Fullness + Alternate Data Bitrate
				bw.Write((uint)4000); // Alternate Buffer Size
			}
			
			bw.Close();
			fs.Close();

			// The count is the number of recorded objects, which is every Extended Stream
			// Properties object found during parsing.
			return _extendedStreamPropertiesDataOffsets.Count;
		}

		/// <summary>
		/// Gets the string description of the specified GUID object.
		/// </summary>
		/// <param name="guid">a GUID object describing an ASF object.</param>
		/// <returns>the known name, or the GUID as a string.</returns>
		private string GetGuidDescription(Guid guid)
		{
			string name;
			if (!_guidToName.TryGetValue(guid, out name))
				return guid.ToString();
			return name;
		}

		/// <summary>
		/// Reads objects in sequence until the position reaches objEnd. Container objects recurse
		/// with their own end offset. Only the first object at level 0 is checked against the ASF
		/// header GUID.
		/// </summary>
		private void ParseMain(long objEnd, int level)
		{
			Guid guid;
			ulong size;

			int objCount = 0;

			while (_br.BaseStream.Position < objEnd)
			{
				ReadObjectHeader(out guid, out size);

				// this is the first object header, confirm that it is an ASF header
				if (level == 0 && objCount == 0 && guid != _guidByName["ASF_Header_Object"])
					throw new Exception("This is not an ASF file.");

				Console.WriteLine(new string(' ', level * 2) + "GUID: " + GetGuidDescription(guid));

				// index of next object
				long newObjEnd = _br.BaseStream.Position + (long)size;
				if (guid == _guidByName["ASF_Header_Object"])
				{
					// skip to start of next object
					_br.ReadBytes(6);
					ParseMain(newObjEnd, level + 1);
				}
				else if (guid == _guidByName["ASF_Header_Extension_Object"])
				{
					// skip to start of next object
					_br.ReadBytes(22);
					ParseMain(newObjEnd, level + 1);
				}
				else if (guid == _guidByName["ASF_Extended_Stream_Properties_Object"])
				{
					// record offset of start of this object
					_extendedStreamPropertiesDataOffsets.Add(_br.BaseStream.Position);
				}
				
				// seek to start of next object
				_br.BaseStream.Seek(newObjEnd, SeekOrigin.Begin);

				objCount++;
			}
		}

		/// <summary>
		/// The stored size counts the 16-byte GUID and 8-byte size as well, so 24 is subtracted. A
		/// size of 30 gives 6 payload bytes. A size below 24 comes from a damaged file and throws, as
		/// subtracting would wrap round and send the parser back to the same object forever.
		/// </summary>
		private void ReadObjectHeader(out Guid objGuid, out ulong objSize)
		{
			objGuid = ReadGuid();
			objSize = ReadUInt64();
			if (objSize < 24)
				throw new Exception("This ASF file is damaged.");
			objSize -= 24;
		}

		private Guid ReadGuid()
		{
			// The 16 bytes are passed straight to the Guid constructor, so its mixed byte order
			// matches the string forms used in InitGuids.
			return new Guid(_br.ReadBytes(16));
		}

		private ulong ReadUInt64()
		{
			return _br.ReadUInt64();
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so each name and each GUID may be registered
		/// only once.
		/// </summary>
		private void AddGuid(string name, string guid)
		{
			Guid tmp = new Guid(guid);
			_guidToName.Add(tmp, name);
			_guidByName.Add(name, tmp);
		}

		/// <summary>
		/// The names registered here are the keys ParseMain looks up. Renaming an entry here breaks
		/// those lookups with a KeyNotFoundException.
		/// </summary>
		private void InitGuids()
		{
			_guidToName = new Dictionary<Guid, string>();
			_guidByName = new Dictionary<string, Guid>();

			// Top level objects
			AddGuid("ASF_Header_Object", "75B22630-668E-11CF-A6D9-00AA0062CE6C");
			AddGuid("ASF_Data_Object", "75B22636-668E-11CF-A6D9-00AA0062CE6C");
			AddGuid("ASF_Simple_Index_Object", "33000890-E5B1-11CF-89F4-00A0C90349CB");
			AddGuid("ASF_Index_Object", "D6E229D3-35DA-11D1-9034-00A0C90349BE");
			AddGuid("ASF_Media_Object_Index_Object", "FEB103F8-12AD-4C64-840F-2A1D2F7AD48C");
			AddGuid("ASF_Timecode_Index_Object", "3CB73FD0-0C4A-4803-953D-EDF7B6228F0C");

			// Header Objects
			AddGuid("ASF_File_Properties_Object", "8CABDCA1-A947-11CF-8EE4-00C00C205365");
			AddGuid("ASF_Stream_Properties_Object", "B7DC0791-A9B7-11CF-8EE6-00C00C205365");
			AddGuid("ASF_Header_Extension_Object", "5FBF03B5-A92E-11CF-8EE3-00C00C205365");
			AddGuid("ASF_Codec_List_Object", "86D15240-311D-11D0-A3A4-00A0C90348F6");
			AddGuid("ASF_Script_Command_Object", "1EFB1A30-0B62-11D0-A39B-00A0C90348F6");
			AddGuid("ASF_Marker_Object", "F487CD01-A951-11CF-8EE6-00C00C205365");
			AddGuid("ASF_Bitrate_Mutual_Exclusion_Object", "D6E229DC-35DA-11D1-9034-00A0C90349BE");
			AddGuid("ASF_Error_Correction_Object", "75B22635-668E-11CF-A6D9-00AA0062CE6C");
			AddGuid("ASF_Content_Description_Object", "75B22633-668E-11CF-A6D9-00AA0062CE6C");
			AddGuid("ASF_Extended_Content_Description_Object", "D2D0A440-E307-11D2-97F0-00A0C95EA850");
			AddGuid("ASF_Content_Branding_Object", "2211B3FA-BD23-11D2-B4B7-00A0C955FC6E");
			AddGuid("ASF_Stream_Bitrate_Properties_Object", "7BF875CE-468D-11D1-8D82-006097C9A2B2");
			AddGuid("ASF_Content_Encryption_Object", "2211B3FB-BD23-11D2-B4B7-00A0C955FC6E");
			AddGuid("ASF_Extended_Content_Encryption_Object", "298AE614-2622-4C17-B935-DAE07EE9289C");
			AddGuid("ASF_Digital_Signature_Object", "2211B3FC-BD23-11D2-B4B7-00A0C955FC6E");
			AddGuid("ASF_Padding_Object", "1806D474-CADF-4509-A4BA-9AABCB96AAE8");
			AddGuid("ASF_Extended_Stream_Properties_Object", "14E6A5CB-C672-4332-8399-A96952065B5A");
			AddGuid("ASF_Advanced_Mutual_Exclusion_Object", "A08649CF-4775-4670-8A16-6E35357566CD");
			AddGuid("ASF_Group_Mutual_Exclusion_Object", "D1465A40-5A79-4338-B71B-E36B8FD6C249");
			AddGuid("ASF_Stream_Prioritization_Object", "D4FED15B-88D3-454F-81F0-ED5C45999E24");
			AddGuid("ASF_Bandwidth_Sharing_Object", "A69609E6-517B-11D2-B6AF-00C04FD908E9");
			AddGuid("ASF_Language_List_Object", "7C4346A9-EFE0-4BFC-B229-393EDE415C85");

			// Header Extension Objects
			AddGuid("ASF_Metadata_Object", "C5F8CBEA-5BAF-4877-8467-AA8C44FA4CCA");
			AddGuid("ASF_Metadata_Library_Object", "44231C94-9498-49D1-A141-1D134E457054");
			AddGuid("ASF_Index_Parameters_Object", "D6E229DF-35DA-11D1-9034-00A0C90349BE");
			AddGuid("ASF_Media_Object_Index_Parameters_Object", "6B203BAD-3F11-48E4-ACA8-D7613DE2CFA7");
			AddGuid("ASF_Timecode_Index_Parameters_Object", "F55E496D-9797-4B5D-8C8B-604DFE9BFB24");
			AddGuid("ASF_Compatibility_Object", "26F18B5D-4584-47EC-9F5F-0E651F0452C9");
			AddGuid("ASF_Advanced_Content_Encryption_Object", "43058533-6981-49E6-9B74-AD12CB86D58C");

			// Stream type GUIDS
			AddGuid("ASF_Audio_Media", "F8699E40-5B4D-11CF-A8FD-00805F5C442B");
			AddGuid("ASF_Video_Media", "BC19EFC0-5B4D-11CF-A8FD-00805F5C442B");
			AddGuid("ASF_Command_Media", "59DACFC0-59E6-11D0-A3AC-00A0C90348F6");
			AddGuid("ASF_JFIF_Media", "B61BE100-5B4E-11CF-A8FD-00805F5C442B");
			AddGuid("ASF_Degradable_JPEG_Media", "35907DE0-E415-11CF-A917-00805F5C442B");
			AddGuid("ASF_File_Transfer_Media", "91BD222C-F21C-497A-8B6D-5AA86BFC0185");
			AddGuid("ASF_Binary_Media", "3AFB65E2-47EF-40F2-AC2C-70A90D71D343");
		}
	}
}
