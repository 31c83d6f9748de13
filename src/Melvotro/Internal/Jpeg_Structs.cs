global using BitMiracle.LibJpeg.Classic;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;

namespace Melvotro.Internal
{
	/// <summary>
	/// What the compressor and decompressor share. Each wraps a BitMiracle struct, which does the
	/// real reading and writing; GlobalState follows that struct's state.
	/// </summary>
	internal abstract class JpegCommonStruct {
		/* libjpeg's state numbers, only the ones the wrappers pass through */
		public enum State {
			CSTATE_START = 100, CSTATE_WRCOEFS = 103,
			DSTATE_START = 200, DSTATE_INHEADER = 201, DSTATE_READY = 202, DSTATE_RDCOEFS = 209, DSTATE_STOPPING = 210
		}

		private readonly jpeg_common_struct m_common;
		public State GlobalState;
		/* Kept here: the library refuses a null monitor, which libjpeg uses for "none" */
		public jpeg_progress_mgr Progress;
		public JQUANT_TBL[] QuantTblPtrs = new JQUANT_TBL[4];
		public JHUFF_TBL[] DcHuffTblPtrs = new JHUFF_TBL[4];
		public JHUFF_TBL[] AcHuffTblPtrs = new JHUFF_TBL[4];

		protected JpegCommonStruct(jpeg_common_struct common) { m_common = common; }

		/* Throws the library's error for code, as libjpeg's ERREXIT does */
		public void ErrorOnExit(J_MESSAGE_CODE code) { m_common.ERREXIT(code); }
	}

	internal class JpegErrorMgr : jpeg_error_mgr {
	}

	/* The decompressor's coefficient arrays, filled by ReadCoefficients */
	internal class jpeg_d_coef_controller {
		public jvirt_array<JBLOCK>[] m_whole_image;
	}

	internal class JpegDecompressStruct : JpegCommonStruct {
		private readonly jpeg_decompress_struct m_info;
		public jpeg_source_mgr _sourceManager;
		public IList MarkerList;
		public jpeg_d_coef_controller Coef;

		public JpegDecompressStruct() : this(new jpeg_decompress_struct(new JpegErrorMgr())) { }
		private JpegDecompressStruct(jpeg_decompress_struct info) : base(info) { m_info = info; }

		public int NumComponents => m_info.Num_components;
		public int ImageWidth => m_info.Image_width;
		public int ImageHeight => m_info.Image_height;
		public jpeg_component_info[] CompInfo => m_info.Comp_info;

		public void OpenStream(Stream input) {
			m_info.jpeg_stdio_src(input);
			_sourceManager = m_info.Src;
		}

		/* The state moves before each call, so one that throws leaves it short of DSTATE_STOPPING */
		public void ReadHeader(bool requireImage) {
			GlobalState = State.DSTATE_INHEADER;
			m_info.jpeg_read_header(requireImage);
			GlobalState = State.DSTATE_READY;
		}

		/* The whole file, one block array per component, kept as Coef.m_whole_image */
		public jvirt_array<JBLOCK>[] ReadCoefficients() {
			GlobalState = State.DSTATE_RDCOEFS;
			Coef = new jpeg_d_coef_controller { m_whole_image = m_info.jpeg_read_coefficients() };
			GlobalState = State.DSTATE_STOPPING;
			return Coef.m_whole_image;
		}

		public void CopyCriticalParameters(JpegCompressStruct dst) { m_info.jpeg_copy_critical_parameters(dst.m_info); }

		/// <summary>
		/// A decoder that read all its coefficients is finished; one stopped part way is aborted,
		/// as finishing would throw. Either way it is back at DSTATE_START, as after jpeg_abort, so
		/// MelvotroJpeg's finalizer leaves it alone.
		/// </summary>
		public void FinishDecompress() {
			if (GlobalState == State.DSTATE_STOPPING)
				m_info.jpeg_finish_decompress();
			else
				m_info.jpeg_abort_decompress();
			GlobalState = State.DSTATE_START;
		}
	}

	internal class JpegCompressStruct : JpegCommonStruct {
		internal readonly jpeg_compress_struct m_info;
		internal jvirt_array<JBLOCK>[] m_coefficients;
		public jpeg_destination_mgr _destManager;
		public int[] NaturalOrder;
		public int LimSe;
		public object ScriptSpace;
		public jpeg_c_coef_controller Coef;

		public JpegCompressStruct(JpegErrorMgr err) : this(new jpeg_compress_struct(err)) { }

		/* The table slots are the library's own arrays, so clearing one clears it there */
		private JpegCompressStruct(jpeg_compress_struct info) : base(info) {
			m_info = info;
			QuantTblPtrs = info.Quant_tbl_ptrs;
			DcHuffTblPtrs = info.Dc_huff_tbl_ptrs;
			AcHuffTblPtrs = info.Ac_huff_tbl_ptrs;
		}

		public int[] QScaleFactor => m_info.q_scale_factor;
		public int NumComponents => m_info.Num_components;
		public int BlockSize { get => m_info.block_size; set => m_info.block_size = value; }
		public bool OptimizeCoding { get => m_info.Optimize_coding; set => m_info.Optimize_coding = value; }

		/* Copied parameters never turn on progressive mode, so the file is one sequential scan */
		public int NumScans => 1;

		public void OpenStream(Stream output) {
			m_info.jpeg_stdio_dest(output);
			_destManager = m_info.Dest;
		}

		/// <summary>
		/// Writes the headers and keeps the arrays. The library encodes from these same arrays only
		/// in JpegFinishCompress, so blocks changed in between are what gets written.
		/// </summary>
		public void WriteCoefficients(jvirt_array<JBLOCK>[] coefficients) {
			m_info.jpeg_write_coefficients(coefficients);
			m_coefficients = coefficients;
			GlobalState = State.CSTATE_WRCOEFS;
		}

		public void JpegFinishCompress() {
			m_info.jpeg_finish_compress();
			GlobalState = State.CSTATE_START;
		}

		/* The library finishes in one call, so this gives the animation a frame, then encodes */
		public IEnumerator MelvotroJpegFinishCompressAsync(LoadingAnim loadingAnim) {
			yield return null;
			JpegFinishCompress();
		}
	}

	internal abstract class jpeg_c_coef_controller {
	}

	/* With a full buffer, m_whole_image is the arrays kept by WriteCoefficients; without one there
	 * is no whole image, as in libjpeg */
	internal class my_c_coef_controller : jpeg_c_coef_controller {
		public jvirt_array<JBLOCK>[] m_whole_image;

		public my_c_coef_controller(JpegCompressStruct cinfo, bool needFullBuffer) {
			if (needFullBuffer)
				m_whole_image = cinfo.m_coefficients;
		}
	}

	internal abstract class jpeg_entropy_decoder {
		public abstract void start_pass();
	}

	internal abstract class jpeg_entropy_encoder {
		public abstract void start_pass(bool gather_statistics);
	}

	internal static class jpeglibutils {
		/* Zigzag position to natural (row-major) position in an 8x8 block */
		public static readonly int[] JpegNaturalOrder = {
			0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5,
			12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
			35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51,
			58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
		};
	}

	/// <summary>
	/// The library keeps a block's coefficients in an internal array; block.data hands out that
	/// array, so writes land in the block. CompInfo's sampling factors under libjpeg's names.
	/// </summary>
	internal static class JpegExtensions {
		[UnsafeAccessor(UnsafeAccessorKind.Field, Name = "data")]
		private static extern ref short[] BlockData(JBLOCK block);

		extension(JBLOCK block) {
			public short[] data => BlockData(block);
		}

		extension(jpeg_component_info info) {
			public int HSampFactor => info.H_samp_factor;
			public int VSampFactor => info.V_samp_factor;
		}
	}
}
