namespace Melvotro.Internal
{
	/// <summary>
	/// Constructing this reports JERR_NOTIMPL through ErrorOnExit. Its start_pass does nothing.
	/// </summary>
	internal class arith_entropy_decoder : jpeg_entropy_decoder {
		public arith_entropy_decoder(JpegDecompressStruct cinfo) {
			cinfo.ErrorOnExit(J_MESSAGE_CODE.JERR_NOTIMPL);
		}

		public override void start_pass() {
		}
	}

	/// <summary>
	/// Same for encoding: construction reports JERR_NOTIMPL.
	/// </summary>
	internal class arith_entropy_encoder : jpeg_entropy_encoder {
		public arith_entropy_encoder(JpegCompressStruct cinfo) {
			cinfo.ErrorOnExit(J_MESSAGE_CODE.JERR_NOTIMPL);
		}

		public override void start_pass(bool gather_statistics) {
		}
	}

	/* Rows of one component, optionally reached through an index table */
	internal class ComponentBuffer {
		private byte[][] m_buffer;
		private int[] m_funnyIndices;
		private int m_funnyOffset;

		/// <summary>
		/// With an index table, row i is m_buffer[m_funnyIndices[i + m_funnyOffset]]. For example,
		/// offset 2 and indices[3]=5 make this[1] return m_buffer[5].
		/// </summary>
		public byte[] this[int i] {
			get {
				if (m_funnyIndices == null)
					return m_buffer[i];

				return m_buffer[m_funnyIndices[i + m_funnyOffset]];
			}
		}

		/// <summary>
		/// Passing no index table makes rows direct, and the offset is then ignored.
		/// </summary>
		public void SetBuffer(byte[][] buf, int[] funnyIndices = null, int funnyOffset = 0) {
			m_buffer = buf;
			m_funnyIndices = funnyIndices;
			m_funnyOffset = funnyOffset;
		}
	}

	/// <summary>
	/// maxcode covers code lengths 1..16 plus the sentinel at 17, and valoffset covers 1..16. Index
	/// 0 of both is unused.
	/// </summary>
	internal class d_derived_tbl {
		/* Basic tables: (element [0] of each array is unused) */
		public JHUFF_TBL pub;		/* pointer to source table */

		/* Decoding workspace: */
		public int[] maxcode = new int[18];	/* largest code of length k (-1 if none) */
		/* (maxcode[17] is a sentinel to ensure huff_DECODE terminates) */
		public int[] valoffset = new int[17];	/* huffval[] offset for codes of length k */
		/* valoffset[k] = huffval[] index of 1st symbol of code length k, less
		 * the smallest code of length k; so given a code of length k, the
		 * corresponding symbol is huffval[code + valoffset[k]]
		 */

		/* Lookahead tables: indexed by the next HUFF_LOOKAHEAD bits of
		 * the input data stream.  If the next Huffman code is no more
		 * than HUFF_LOOKAHEAD bits long, we can obtain its length and
		 * the corresponding symbol directly from these tables.
		 */
		public int[] look_nbits = new int[256];	/* # bits, or 0 if too long */
		public byte[] look_sym = new byte[256];	/* symbol, or unused */
	}
}
