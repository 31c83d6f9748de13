/*
 * Turns a JPEG into a flat array of its quantized DCT coefficients (ImageData) and writes that
 * array back out as a JPEG. Decoding reads the header and coefficients, works out each component's
 * size in 8x8 blocks from its sampling factors, and copies every block's 64 values in component,
 * block-row, block order. Encoding copies parameters from the same decompressor, installs a
 * full-image coefficient controller, and refills it from ImageData in that same order. A decode
 * must therefore run first, since the decompressor, coefficient arrays and block counts it leaves
 * behind are the state encoding reads. The async variants are coroutines that yield when the
 * loading animation asks for a frame.
 */
using System;
using System.Collections;
using System.IO;
using Melvotro.Internal;

namespace Melvotro
{
	public class MelvotroJpeg : IDisposable
	{
		public MelvotroJpeg() { }
		/// <summary>
		/// Any exception is swallowed, so a failed decode leaves ImageData null, or allocated but
		/// only partly filled if the copy loop fails.
		/// </summary>
		public MelvotroJpeg(Stream imageData) 
		{
			try {
				SafeSnapDecompress (imageData);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// The texture is first re-encoded with EncodeToJPG, so the coefficients come from that new
		/// encoding, not from the file the texture was loaded from.
		/// </summary>
		public MelvotroJpeg(UnityEngine.Texture2D texture2D) 
		{
			try {
				using (MemoryStream msImage = new MemoryStream(texture2D.EncodeToJPG())) {
					SafeSnapDecompress (msImage);
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Finishes decompression only when the decompressor has left its start state; Dispose just
		/// suppresses this, so a disposed object skips the call.
		/// </summary>
		~MelvotroJpeg()
		{
			if (_decompressStruct != null && _decompressStruct.GlobalState != JpegCommonStruct.State.DSTATE_START) {
				_decompressStruct.FinishDecompress ();
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		// Properties

		public short[] ImageData { get; set; }

		/// <summary>
		/// Ceiling division for unsigned values, e.g. a=100, b=16 gives 115/16 = 7.
		/// </summary>
		private uint DivRoundUp(uint a, uint b)
	    {
	      return (a + b - 1) / b;
	    }

		private const uint CoeffPerBlock = 64u;
		private JpegCompressStruct _compressStruct;
		private JpegDecompressStruct _decompressStruct;
		private jvirt_array<JBLOCK>[] _coefficients;
		private uint[] _heightInBlocks;
		private uint[] _widthInBlocks;

	    private ushort Max(ushort a, ushort b)
	    {
	      return (a > b) ? a : b;
	    }

		/// <summary>
		/// Exceptions are not rethrown; false tells the caller that the output is empty or partial.
		/// </summary>
		public bool SafeSnapWriteJpeg(Stream output)
		{
			try {
				SafeSnapCompress (output);
			}
			catch (Exception) {
				return false;
			}
			return true;
		}

		private void SafeSnapDecompress(Stream input)
		{
			_decompressStruct = new JpegDecompressStruct();
			jpeg_create_decompress (_decompressStruct);
			_decompressStruct.OpenStream (input);
			_decompressStruct.ReadHeader (true);
			_coefficients = _decompressStruct.ReadCoefficients ();

            // The largest sampling factors set the MCU size that every component's block count is
            // scaled against.
            ushort max_v_sample_factor = 0;
            ushort max_h_sample_factor = 0;
            for (ushort ci = 0; ci < _decompressStruct.NumComponents; ci++)
            {
                max_v_sample_factor = Max(max_v_sample_factor, (ushort)_decompressStruct.CompInfo[ci].VSampFactor);
                max_h_sample_factor = Max(max_h_sample_factor, (ushort)_decompressStruct.CompInfo[ci].HSampFactor);
            }

            _heightInBlocks = new uint[_decompressStruct.NumComponents];
            _widthInBlocks = new uint[_decompressStruct.NumComponents];
            for (ushort ci = 0; ci < _decompressStruct.NumComponents; ci++)
            {
                // For a 100x75 image with 2x2 luma and 1x1 chroma: luma rows are ceil(150/16)=10
                // and columns ceil(200/16)=13; chroma rows are ceil(75/16)=5 and columns
                // ceil(100/16)=7.
                _heightInBlocks[ci] = DivRoundUp((uint)(_decompressStruct.ImageHeight * _decompressStruct.CompInfo[ci].VSampFactor), 8u * max_v_sample_factor);
                _widthInBlocks[ci] = DivRoundUp((uint)(_decompressStruct.ImageWidth * _decompressStruct.CompInfo[ci].HSampFactor), 8u * max_h_sample_factor);
            }

            ulong totalDataSize = 0;
            for (ushort ci = 0; ci < _decompressStruct.NumComponents; ci++) {
                // Each block holds 64 coefficients, so the 10x13 luma example contributes 130
                // blocks, or 8320 values.
                totalDataSize += CoeffPerBlock * _heightInBlocks[ci] * _widthInBlocks[ci];
            }

            ImageData = new short[totalDataSize];

			ulong linindex = 0;
            for (ushort ci = 0; ci < _decompressStruct.NumComponents; ci++)
            {
                int currow = 0;
                while (currow < _heightInBlocks[ci])
                {
                    int naccess = 1;
                    // Coefficients are read one block row at a time from the decompressor's
                    // coefficient controller; naccess stays 1, so the inner row loop runs once per
                    // pass.
                    JBLOCK[][] buffer_array = _decompressStruct.Coef.m_whole_image[ci].Access(currow, naccess);
                    for (int irow = 0; irow < naccess; irow++)
                    {
                        for (int iblock = 0; iblock < _widthInBlocks[ci]; iblock++)
                        {
                            for (int j = 0; j < CoeffPerBlock; j++)
                            {
                            	// Layout is component-major, then block row, then block, then the
                            	// block's 64 entries; encoding relies on exactly this order.
                            	ImageData[linindex] = buffer_array[irow][iblock][j];
                                linindex++;
                            }
                        }
                    }

                    currow += naccess;
                }
            }
		}

		/// <summary>
		/// If the texture cannot be re-encoded, the coroutine ends quietly with ImageData
		/// unchanged.
		/// </summary>
		public IEnumerator SafeSnapDecompressAsync(UnityEngine.Texture2D texture2D, LoadingAnim loadingAnim)
		{
			yield return null;
			Stream input;
			try {
				input = new MemoryStream(texture2D.EncodeToJPG());
			}
			catch (Exception) {
				yield break;
			}

			// Yields the stream-based coroutine so that, under Unity's scheduler, it runs to
			// completion before this one resumes.
			yield return SafeSnapDecompressAsync (input, loadingAnim);
		}
		
		/// <summary>
		/// Unlike the constructors, this path catches nothing, so decoder exceptions surface
		/// through the coroutine's MoveNext.
		/// </summary>
		public IEnumerator SafeSnapDecompressAsync(Stream input, LoadingAnim loadingAnim)
		{
			yield return null;
			_decompressStruct = new JpegDecompressStruct();
			jpeg_create_decompress (_decompressStruct);
			_decompressStruct.OpenStream (input);
			_decompressStruct.ReadHeader (true);
			_coefficients = _decompressStruct.ReadCoefficients ();

            ushort max_v_sample_factor = 0;
            ushort max_h_sample_factor = 0;
            for (ushort ci = 0; ci < _decompressStruct.NumComponents; ci++)
            {
                max_v_sample_factor = Max(max_v_sample_factor, (ushort)_decompressStruct.CompInfo[ci].VSampFactor);
                max_h_sample_factor = Max(max_h_sample_factor, (ushort)_decompressStruct.CompInfo[ci].HSampFactor);
            }

            _heightInBlocks = new uint[_decompressStruct.NumComponents];
            _widthInBlocks = new uint[_decompressStruct.NumComponents];
            for (ushort ci = 0; ci < _decompressStruct.NumComponents; ci++)
            {
                _heightInBlocks[ci] = DivRoundUp((uint)(_decompressStruct.ImageHeight * _decompressStruct.CompInfo[ci].VSampFactor), 8u * max_v_sample_factor);
                _widthInBlocks[ci] = DivRoundUp((uint)(_decompressStruct.ImageWidth * _decompressStruct.CompInfo[ci].HSampFactor), 8u * max_h_sample_factor);
            }

            ulong totalDataSize = 0;
            for (ushort ci = 0; ci < _decompressStruct.NumComponents; ci++) {
                totalDataSize += CoeffPerBlock * _heightInBlocks[ci] * _widthInBlocks[ci];
            }

            ImageData = new short[totalDataSize];

			// Splits the header work and the allocation from the copy loop across separate frames.
			yield return null;

			ulong linindex = 0;
            for (ushort ci = 0; ci < _decompressStruct.NumComponents; ci++)
            {
                int currow = 0;
                while (currow < _heightInBlocks[ci])
                {
                    int naccess = 1;
                    JBLOCK[][] buffer_array = _decompressStruct.Coef.m_whole_image[ci].Access(currow, naccess);
                    for (int irow = 0; irow < naccess; irow++)
                    {
                        for (int iblock = 0; iblock < _widthInBlocks[ci]; iblock++)
                        {
                            for (int j = 0; j < CoeffPerBlock; j++)
                            {
                            	ImageData[linindex] = buffer_array[irow][iblock][j];
                                linindex++;
                            }

                            // Gives up the frame after a block only when the animation signals a
                            // frame is due; otherwise copying continues in the same frame.
                            if (loadingAnim.IS_NEXT_FRAME_READY) {
								yield return null;
							}
                        }
                    }

                    currow += naccess;
                }
            }

			yield return null;
			
			// The stream is disposed only when the coroutine runs to its end; the synchronous path
			// leaves disposal to the caller.
			input.Dispose();
		}
		
		private void SafeSnapCompress(Stream output)
		{
			_compressStruct = new JpegCompressStruct(new JpegErrorMgr());
			jpeg_create_compress (_compressStruct);
			// Reuses the decoded image's parameters, so a prior successful decode is required or
			// this throws on a null decompressor.
			_decompressStruct.CopyCriticalParameters (_compressStruct);
            _compressStruct.OpenStream(output);

            // With optimized coding turned on, the controller below is always built with a
            // whole-image buffer, since its second argument is true.
            _compressStruct.OptimizeCoding = true;
            _compressStruct.WriteCoefficients(_coefficients);

            // Replaces the controller set up by WriteCoefficients, so the blocks written are the
            // ones filled from ImageData below, which lets edits to that array reach the output.
            _compressStruct.Coef = new my_c_coef_controller(_compressStruct,
                (_compressStruct.NumScans > 1) || _compressStruct.OptimizeCoding);

            my_c_coef_controller mccc = _compressStruct.Coef as my_c_coef_controller;
            // If the controller is not this type, nothing is written and SafeSnapWriteJpeg still
            // returns true.
            if (mccc == null)
            {
	            return;
	        }

            // Mirrors the decode loop and reuses its block counts, so ImageData must keep its
            // length and order for each value to return to its original slot.
            ulong linindex = 0;
            for (ushort ci = 0; ci < _compressStruct.NumComponents; ci++)
            {
                int currow = 0;
                while (currow < _heightInBlocks[ci])
                {
                    int naccess = 1;
                    JBLOCK[][] buffer_array = mccc.m_whole_image[ci].Access(currow, naccess);
                    for (int irow = 0; irow < naccess; irow++)
                    {
                        for (uint iblock = 0; iblock < _widthInBlocks[ci]; iblock++)
                        {
                            for (uint j = 0; j < CoeffPerBlock; j++)
                            {
                            	buffer_array[irow][(int)iblock].data[(int)j] = ImageData[linindex];
                                linindex++;
                            }
                        }
                    }

                    currow += naccess;
                }
            }

			// Compression is finished before the decompressor, which moves the decompressor out of
			// its start state.
			_compressStruct.JpegFinishCompress();
			_decompressStruct.FinishDecompress();
		}

		public IEnumerator SafeSnapCompressAsync(Stream output, LoadingAnim loadingAnim)
		{
			yield return null;
			_compressStruct = new JpegCompressStruct(new JpegErrorMgr());
			jpeg_create_compress (_compressStruct);
			_decompressStruct.CopyCriticalParameters (_compressStruct);
            _compressStruct.OpenStream(output);

            _compressStruct.OptimizeCoding = true;
            _compressStruct.WriteCoefficients(_coefficients);

            _compressStruct.Coef = new my_c_coef_controller(_compressStruct,
                (_compressStruct.NumScans > 1) || _compressStruct.OptimizeCoding);

            my_c_coef_controller mccc = _compressStruct.Coef as my_c_coef_controller;
            if (mccc == null)
            {
	            yield break;
	        }

            yield return null;
            ulong linindex = 0;
            for (ushort ci = 0; ci < _compressStruct.NumComponents; ci++)
            {
                int currow = 0;
                while (currow < _heightInBlocks[ci])
                {
                    int naccess = 1;
                    JBLOCK[][] buffer_array = mccc.m_whole_image[ci].Access(currow, naccess);
                    for (int irow = 0; irow < naccess; irow++)
                    {
                        for (uint iblock = 0; iblock < _widthInBlocks[ci]; iblock++)
                        {
                            for (uint j = 0; j < CoeffPerBlock; j++)
                            {
                            	buffer_array[irow][(int)iblock].data[(int)j] = ImageData[linindex];
                                linindex++;
                            }

                            if (loadingAnim.IS_NEXT_FRAME_READY) {
								yield return null;
							}
                        }
                    }

                    currow += naccess;
                }
            }

			// Finishing runs as a nested coroutine so it can also yield between frames.
			yield return _compressStruct.MelvotroJpegFinishCompressAsync(loadingAnim);
			_decompressStruct.FinishDecompress();

			yield return null;
		}

		/// <summary>
		/// Resets tables and settings before parameters are copied in: all four quantization and
		/// Huffman table slots cleared, quality scaling at 100, 8x8 blocks whose last coefficient
		/// index is 63.
		/// </summary>
		private void jpeg_create_compress(JpegCompressStruct cinfo)
		{
			cinfo.Progress = null;		/* progress monitor not yet in effect */
			cinfo._destManager = null;		/* ditto */

			int i = 0;
			for (; i < 4; i++) {
				cinfo.QuantTblPtrs[i] = null;
				cinfo.QScaleFactor[i] = 100;
			}

			i = 0;
	      	for (; i < 4; i++) {
		        cinfo.DcHuffTblPtrs[i] = null;
		        cinfo.AcHuffTblPtrs[i] = null;
		    }

		    /* Must do it here for emit_dqt in case jpeg_write_tables is used */
		    cinfo.BlockSize = 8;
		    cinfo.NaturalOrder = jpeglibutils.JpegNaturalOrder;
		    cinfo.LimSe = 63;
		    cinfo.ScriptSpace = null;	/* Should have no effect anyway */

		    /* Mark cinfo as not valid for subsequent destroy_compress */
		    cinfo.GlobalState = JpegCommonStruct.State.CSTATE_START;
		}

		/// <summary>
		/// Mirrors jpeg_create_compress for the reader; the start state it sets is what the
		/// finalizer checks before finishing.
		/// </summary>
		private void jpeg_create_decompress(JpegDecompressStruct cinfo)
		{
			cinfo.Progress = null;		/* progress monitor not yet in effect */
			cinfo._sourceManager = null;		/* ditto */

			int i = 0;
			for (; i < 4; i++)
				cinfo.QuantTblPtrs[i] = null;

			i = 0;
	      	for (; i < 4; i++) {
		        cinfo.DcHuffTblPtrs[i] = null;
		        cinfo.AcHuffTblPtrs[i] = null;
		    }

		    cinfo.MarkerList = null;

		    /* Mark cinfo as not valid for subsequent destroy_decompress */
		    cinfo.GlobalState = JpegCommonStruct.State.DSTATE_START;
		}
	}
}
