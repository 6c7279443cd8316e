/*
 * Indexes the atom tree of an MP4/M4A stream without reading atom contents. LoadFromStream resets
 * all state and walks the whole stream recursively. It records each atom's parent and keeps the
 * first moov, mdat, moov/udta and moov/udta/meta atoms, plus the chunk offset table when LoadStco
 * was set beforehand. Callers then use ParentAtom to find a container,
 * MoovAtomAppearsAfterMdatAtom for atom order, and CreateMetaAtom for an unsaved meta atom at the
 * end of udta.
 */
using System.Collections.Generic;
using System.IO;

namespace ZalreLia.AudioFormats.M4A
{
	public class M4AAudioFile
	{
		private const string MetaPath = "moov/udta/meta";
		private const string UdtaPath = "moov/udta";
		private const string StcoPath = "moov/trak/mdia/minf/stbl/stco";

		/// <summary>
		/// Only these atoms are descended into; any other atom is stepped over as a whole.
		/// </summary>
		private static readonly HashSet<string> ContainerAtoms = new HashSet<string>
		{
			"moov", "trak", "mdia", "minf", "stbl", "udta", "meta", "ilst"
		};

		/// <summary>
		/// Keyed by atom instance, with top-level atoms mapped to null; each load clears it, so
		/// atoms from an earlier load no longer resolve.
		/// </summary>
		private readonly Dictionary<M4AAtom, M4AAtom> _parents = new Dictionary<M4AAtom, M4AAtom>();
		private M4AAtom _moovAtom;
		private M4AAtom _mdatAtom;
		private M4AAtom _udtaAtom;

		public bool LoadStco { get; set; }

		public M4AAtom MetaAtom { get; private set; }

		public M4ASTCOAtom M4AstcoAtom { get; private set; }

		public bool MoovAtomAppearsAfterMdatAtom
		{
			get
			{
				// With either atom missing the order cannot be compared, and the answer is true.
				if (_moovAtom == null || _mdatAtom == null)
				{
					return true;
				}

				return _moovAtom.Offset > _mdatAtom.Offset;
			}
		}

		public void LoadFromStream(Stream stream, string filename)
		{
			_parents.Clear();
			_moovAtom = null;
			_mdatAtom = null;
			_udtaAtom = null;
			MetaAtom = null;
			M4AstcoAtom = null;

			ReadAtoms(stream, 0, stream.Length, null, string.Empty);
		}

		public M4AAtom CreateMetaAtom()
		{
			if (_udtaAtom == null)
			{
				// Null when the last load found no moov/udta atom.
				return null;
			}

			// The atom exists only in memory: its offset is just past udta's end, its size is 0,
			// and it is registered as udta's child so ParentAtom finds udta.
			var meta = new M4AAtom
			{
				Name = "meta",
				Offset = _udtaAtom.Offset + _udtaAtom.Size,
				Size = 0
			};
			_parents[meta] = _udtaAtom;

			return meta;
		}

		public M4AAtom ParentAtom(M4AAtom atom)
		{
			if (atom != null && _parents.TryGetValue(atom, out M4AAtom parent))
			{
				return parent;
			}

			return null;
		}

		private void ReadAtoms(Stream stream, long start, long end, M4AAtom parent, string parentPath)
		{
			long position = start;
			// Eight bytes are the minimum atom header: a 4-byte size and a 4-byte name.
			while (position + 8 <= end)
			{
				stream.Position = position;
				var atom = new M4AAtom();
				atom.LoadFromStream(stream);

				// The 32-bit size is reinterpreted as unsigned so sizes above int.MaxValue stay
				// positive.
				long size = (uint)atom.Size;
				long headerSize = 8;
				// Size 1 announces a 64-bit size in the next 8 bytes, which makes the header 16
				// bytes long.
				if (size == 1)
				{
					if (position + 16 > end)
					{
						return;
					}
					long high = (uint)M4AHelpers.GetBytes(stream, 4);
					long low = (uint)M4AHelpers.GetBytes(stream, 4);
					size = (high << 32) | low;
					headerSize = 16;
				}
				else if (size == 0)
				{
					// Size 0 means the atom runs to the end of the enclosing range; the stored
					// Size is capped at int.MaxValue.
					size = end - position;
					atom.Size = size > int.MaxValue ? int.MaxValue : (int)size;
				}

				// A size smaller than its own header, or reaching past the range end, stops the
				// scan of this level and leaves later siblings unread without an error.
				if (size < headerSize || size > end - position)
				{
					return;
				}

				_parents[atom] = parent;
				// Paths join names from the top, such as moov/udta/meta, so an atom is recorded
				// only at its expected nesting depth.
				string path = parentPath.Length == 0 ? atom.Name : parentPath + "/" + atom.Name;

				if (path == "moov" && _moovAtom == null)
				{
					_moovAtom = atom;
				}
				else if (path == "mdat" && _mdatAtom == null)
				{
					_mdatAtom = atom;
				}
				else if (path == UdtaPath && _udtaAtom == null)
				{
					_udtaAtom = atom;
				}
				else if (path == MetaPath && MetaAtom == null)
				{
					MetaAtom = atom;
				}
				else if (path == StcoPath && LoadStco && M4AstcoAtom == null)
				{
					// Reading starts after the header and is bounded by the atom's end, so a large
					// entry count cannot read past it.
					stream.Position = position + headerSize;
					var stco = new M4ASTCOAtom();
					stco.LoadFromStream(stream, position + size);
					M4AstcoAtom = stco;
				}

				if (ContainerAtoms.Contains(atom.Name))
				{
					long childStart = position + headerSize;
					// With these 4 extra bytes, meta's children begin 12 bytes after its offset.
					if (atom.Name == "meta")
					{
						// version and flags
						childStart += 4;
					}
					ReadAtoms(stream, childStart, position + size, atom, path);
				}

				// Example: an atom at 32 with size 100 moves the scan to 132, whether or not its
				// children were read.
				position += size;
			}
		}
	}
}
