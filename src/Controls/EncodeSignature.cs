/*
 * Turns a signature bitmap into a compact, bit-packed run-length byte array on a worker thread,
 * then hands the result and a caller-supplied key to OnSignatureFinished. One constructor can
 * first scale the bitmap onto a white canvas that fits a default height and width. StartEncode
 * spawns a thread whose EncodeThread calls Encode and then raises the event. Encode walks the
 * pixels between the signature's extreme corners row by row, classes each one as dark or light,
 * and records alternating run lengths. From the mean dark and light run lengths it builds four
 * candidate bit-width pairs, has GetArraySizeForEncodingMethod estimate each one, and has
 * CreateByteArray write the smallest after a 20-byte header.
 */
using System;
using System.Collections;
using System.Threading;
using System.Drawing;
using System.Text;
using log4net;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	/// <summary>
	/// Run-length encodes a signature bitmap on a background thread.
	/// </summary>
	public class EncodeSignature
	{
		private readonly static ILog _log = LogManager.GetLogger(typeof(EncodeSignature));

		#region Variables

		/// <summary>
		/// The image Encode reads; its ExtremeTopLeft and ExtremeBottomRight bound the scanned area
		/// and are inclusive at both ends. The resizing constructor replaces it with a scaled copy.
		/// </summary>
		private SignatureBitmap			_signature = null;
		/// <summary>
		/// Passed back untouched with the result so a handler can tell which request finished; null
		/// when the single-argument constructor is used.
		/// </summary>
		private object					_key;
		#endregion	

		#region Public events and delegates 

		/// <summary>
		/// Receives the encoded bytes and the key given to the constructor. A zero-length array
		/// means Encode threw.
		/// </summary>
		public delegate void			SignatureFinished(byte[] signature, object key);
		/// <summary>
		/// Raised on the encoding thread, not on the thread that called StartEncode, so handlers
		/// run there.
		/// </summary>
		public event SignatureFinished	OnSignatureFinished;

		#endregion
		/// <summary>
		/// Constructor - pass in the bitmap of the signature
		/// </summary>
		/// <param name="sig"></param>
		public EncodeSignature(SignatureBitmap sig)
		{
			_signature = sig;
			_key = null;
		}

		/// <summary>
		/// With resizeImage false this only stores the bitmap and key, and the bitmap's own extreme
		/// corners are used. Otherwise the whole bitmap is scaled to a target height, keeping its
		/// aspect ratio. If that height would make the image too wide, it is scaled to the target
		/// width instead.
		/// </summary>
		public EncodeSignature(SignatureBitmap sig, Object key, bool resizeImage)
		{
			_signature = sig;
			_key = key;
            if (resizeImage)
            {
				double aspectRatio = (double)_signature.Bitmap.Width / (double)_signature.Bitmap.Height;
                
                // The target sizes come from Consts.Ints, with 158 and 490 passed as the second
                // arguments. Example: a 400x100 bitmap has ratio 4.0, so width 158 * 4 = 632
                // exceeds 490; width becomes 490 and height becomes (int)(490 / 4.0) = 122.
                int imageHeight = Consts.Ints["DefaultSignatureHeight", 158]; 
                int imageWidth = (int)((double)imageHeight * aspectRatio);
                if(imageWidth > Consts.Ints["DefaultSignatureWidth", 490])
                {
					imageWidth = Consts.Ints["DefaultSignatureWidth", 490];
					imageHeight = (int)((double)imageWidth / aspectRatio);
				}
                Rectangle rect = new Rectangle(0, 0, imageWidth, imageHeight);
			    
				Bitmap bmp = new Bitmap(imageWidth, imageHeight); 
				Graphics g = Graphics.FromImage(bmp);
				g.Clear(Color.White);
				
				// Scales the full source rectangle into the full destination rectangle, drawn over
				// the white fill.
				g.DrawImage(_signature.Bitmap, rect, new Rectangle(0, 0, _signature.Bitmap.Width, _signature.Bitmap.Height), GraphicsUnit.Pixel);
				g.Dispose();

                // After scaling, the extreme corners span the entire new bitmap, so Encode scans
                // every pixel of it rather than a cropped region.
                _signature = new SignatureBitmap(bmp);
                _signature.ExtremeTopLeft = new Point(0, 0); 
                _signature.ExtremeBottomRight = new Point(bmp.Width - 1, bmp.Height - 1);
            }             
		}

		/// <summary>
		/// Start the thread encoding the signature - when done fires an event.
		/// </summary>
		public void StartEncode()
		{
			// The thread is neither kept nor joined, and completion is reported only through
			// OnSignatureFinished. Calling this twice starts two encodes over the same bitmap.
			Thread thread = new Thread(new ThreadStart(this.EncodeThread));
			thread.Name = "Encode Signature";
			//	Fire and forget this thread.
			thread.Start();
		}

		/// <summary>
		/// Runs on the worker thread. Any exception from Encode is logged and replaced by an empty
		/// array, so subscribers are still notified and see zero length as the failure signal.
		/// </summary>
		private void EncodeThread()
		{
			byte[] bytes = null;
			try
			{
				_log.Debug("Start signature encoding");
				bytes = Encode();
				_log.Debug("Finish signature encoding");
			}
			catch(Exception e)
			{
				_log.ErrorFormat("Error encoding signature: {0}", e.Message);
				bytes = new byte[0];
			}

			// When nobody has subscribed, the event is not raised and the result is discarded.
			if(OnSignatureFinished != null)
				OnSignatureFinished(bytes, _key);
		}

		/// <summary>
		/// Runs are not reset at row ends, so a light run can carry on from the end of one row into
		/// the start of the next. The counts in oConsecutiveCounts alternate colours, starting with
		/// the colour of the first pixel, and each count is at least 1.
		/// </summary>
		private byte[] Encode()
		{
			_log.Debug("encode");
			ArrayList oConsecutiveCounts = new ArrayList();
			ArrayList oOnBytes = new ArrayList();
			ArrayList oOffBytes = new ArrayList();
			ArrayList alOptions = new ArrayList();
			byte[] oEncodedArray = null;
			// These are coordinate differences between the extreme corners, and they are written
			// into the header as width and height.
			int iWidth = _signature.ExtremeBottomRight.X - _signature.ExtremeTopLeft.X;
			int iHeight = _signature.ExtremeBottomRight.Y - _signature.ExtremeTopLeft.Y; 
			int iTotalWhite = 0;
			int iTotalBlack = 0;
			int iCountWhite = 0;
			int iCountBlack = 0;
			int iWhiteBits = 0;
			int iBlackBits = 0;
			int iAverageBlack = 0;
			int iAverageWhite = 0;
			// Remembers the colour of the first run. The counts list carries no colour marks, so
			// this flag is what tells the later passes which colour index 0 belongs to.
			bool bEncodeBlack = true;
			int iTempEncodingSize = 0;
			int iMaxWhite = 0;
			int iMaxBlack = 0;
			int iMinWhite = 0;
			int iMinBlack = 0;
			_log.Debug("start encode from " + _signature.ExtremeTopLeft.ToString() + " to " + _signature.ExtremeBottomRight.ToString());
			for(int y = _signature.ExtremeTopLeft.Y; y <= _signature.ExtremeBottomRight.Y; y++)
			{
				for(int x = _signature.ExtremeTopLeft.X; x <= _signature.ExtremeBottomRight.X; x++)
				{
					// The alpha byte is masked off and the remaining 0xRRGGBB value is compared
					// with the limit as one integer, so red dominates. Pure blue 0x0000FF is below
					// the limit and counts as dark, while 0x800000 is above it and counts as
					// light.
					int argb = _signature.Bitmap.GetPixel(x, y).ToArgb() & 0x00ffffff;
					//	An RGB of 8355711 is medium grey
					if(argb <= 8355711)
					{
						//	Pixel is dark - if there is a white count we store
						//	it away, then increment the black count.
						if(oConsecutiveCounts.Count == 0 && iCountWhite == 0)
						{
							// True only while nothing has been stored and no light pixel has been
							// seen, which means during the first run.
							bEncodeBlack = true;
						}

						// A dark pixel after light ones closes the light run. The run's length is
						// added to the total, the run is counted and stored, and this pixel starts
						// a new dark run of length 1.
						if(iCountWhite > 0)
						{
							//	Add the white count to the total.
							iTotalWhite += iCountWhite;
							//	Add the bit to the average count
							iAverageWhite++;
							//	Keep track of the max white count
							if(iCountWhite > iMaxWhite)
							{
								iMaxWhite = iCountWhite;
							}
							if(iMinWhite == 0)
							{
								iMinWhite = iCountWhite;
							}
							if(iCountWhite < iMinWhite)
							{
								iMinWhite = iCountWhite;
							}
							//	And store away this count.
							oConsecutiveCounts.Add(iCountWhite);
							//	reset the consecutive count and keep a count of the colour changes.
							iCountWhite = 0;
							iCountBlack++;
						}
						//	On to the next point.
						else
						{	
							iCountBlack++;
						}
					}
					else
					{
						//	Pixel is light - if there is a black count we store
						//	it away, then increment the white count.
						if(oConsecutiveCounts.Count == 0 && iCountBlack == 0)
						{
							// Mirror of the dark case: a light first pixel means the sequence
							// starts with a light run.
							bEncodeBlack = false;
						}

						// A light pixel after dark ones closes the dark run the same way, and this
						// pixel starts a light run of length 1.
						if(iCountBlack > 0)
						{
							//	Add the black count to the total.
							iTotalBlack += iCountBlack;
							//	Add the count to the average black.
							iAverageBlack++;
							//	Keep track of the maximum black count.
							if(iCountBlack > iMaxBlack)
							{
								iMaxBlack = iCountBlack;
							}
							if(iMinBlack == 0)
							{
								iMinBlack = iCountBlack;
							}
							if(iCountBlack < iMinBlack)
							{
								iMinBlack = iCountBlack;
							}
							//	Store away this count.
							oConsecutiveCounts.Add(iCountBlack);
							//	zero off the black count and keep count of the colour changes.
							iCountBlack = 0;
							iCountWhite++;
						}
						else
						{
							//	Next point
							iCountWhite++;
						}
					}
				}
			}
			// After each pixel exactly one of the two counts is nonzero, because closing a run
			// zeroes it. So this stores the still-open last run. An empty region leaves both
			// counts at zero and the list empty, and the output is then just the header.
			if(iCountBlack > 0)
			{
				//	Add the black count to the total.
				iTotalBlack += iCountBlack;
				//	Store away the last black count.
				oConsecutiveCounts.Add(iCountBlack);
				//	Add the count to the average black.
				iAverageBlack++;
			}
			else if(iCountWhite > 0)
			{
				//	Add the white count to the total.
				iTotalWhite += iCountWhite;
				//	Store away the last white count.
				oConsecutiveCounts.Add(iCountWhite);
				//	Add the count to the average white.
				iAverageWhite++;
			}

			_log.Debug("calculate encoding method");
			//	Divide by zero
			if(iAverageBlack == 0)
				iAverageBlack = 1;
			// At this point iAverageBlack and iAverageWhite hold the number of runs of each
			// colour. Turning 0 into 1 lets an image with no runs of one colour divide safely,
			// giving a mean of 0.
			if(iAverageWhite == 0)
				iAverageWhite = 1;
			// Here iBlackBits and iWhiteBits hold the rounded mean run length, not a bit count.
			// Example: 10 dark pixels in 3 runs gives 10 / 3 + 0.5 = 3.83, which becomes 4.
			// Convert.ToInt32 rounds halves to even, so an exact mean of 3 gives 3.5 and becomes
			// 4.
			iBlackBits = Convert.ToInt32(Convert.ToDouble(iTotalBlack) / Convert.ToDouble(iAverageBlack) + 0.5); 
			iWhiteBits = Convert.ToInt32(Convert.ToDouble(iTotalWhite) / Convert.ToDouble(iAverageWhite) + 0.5);
			//	Set up the four encoding options to start with
			iTempEncodingSize = 0;
			// The two Set methods fill these four options to cover every pairing of a narrower and
			// a wider field for each colour.
			alOptions.Add(new cEncodingOption());
			alOptions.Add(new cEncodingOption());
			alOptions.Add(new cEncodingOption());
			alOptions.Add(new cEncodingOption());
			
			_log.DebugFormat("set black - {0}", iBlackBits);
			SetBlackEncoding(alOptions, iBlackBits); 
			_log.DebugFormat("set white - {0}", iWhiteBits);
			SetWhiteEncoding(alOptions, iWhiteBits);
			_log.Debug("For each encoding type get an idea of the size of the result array.");
			int iMinEncodingSize = 0;
			int iMinEncodingIndex = 0;
			// Each option's size is estimated. A later option replaces the current best only when
			// it is strictly smaller, so ties keep the earlier index. The estimate is never 0
			// because it includes a fixed 18 bits, so the zero test only seeds the first option.
			for(int i = 0; i < alOptions.Count; i++)
			{
				oOnBytes = new ArrayList();
				oOffBytes = new ArrayList();
				
				// Within an option, iAverageWhite and iAverageBlack mean the largest value the
				// field can hold, 2^bits − 1, not a count of runs.
				iWhiteBits	= ((cEncodingOption)alOptions[i]).iWhiteBits; 
				iAverageWhite = ((cEncodingOption)alOptions[i]).iAverageWhite; 
				iBlackBits = ((cEncodingOption)alOptions[i]).iBlackBits;
				iAverageBlack = ((cEncodingOption)alOptions[i]).iAverageBlack; 
				
				((cEncodingOption)alOptions[i]).iEncodingSize = GetArraySizeForEncodingMethod(oConsecutiveCounts, bEncodeBlack, iBlackBits, iAverageBlack, iWhiteBits, iAverageWhite);

				if(iMinEncodingSize == 0)
				{
					iMinEncodingSize = ((cEncodingOption)alOptions[i]).iEncodingSize;
				}
				else if(iMinEncodingSize > ((cEncodingOption)alOptions[i]).iEncodingSize)
				{
					iMinEncodingSize = ((cEncodingOption)alOptions[i]).iEncodingSize; 
					iMinEncodingIndex = i;
				}
			 }
			_log.Debug("create byte array");
			// Reloads the winning option's widths and limits for the real encode.
			iWhiteBits	= ((cEncodingOption)alOptions[iMinEncodingIndex]).iWhiteBits; 
			iAverageWhite = ((cEncodingOption)alOptions[iMinEncodingIndex]).iAverageWhite; 
			iBlackBits = ((cEncodingOption)alOptions[iMinEncodingIndex]).iBlackBits;
			iAverageBlack = ((cEncodingOption)alOptions[iMinEncodingIndex]).iAverageBlack; 

			// Top and left are the extreme top-left Y and X. CreateByteArray takes height before
			// width but writes width first.
			oEncodedArray = CreateByteArray(oConsecutiveCounts, bEncodeBlack, iBlackBits, iAverageBlack, iWhiteBits, iAverageWhite, _signature.ExtremeTopLeft.Y, _signature.ExtremeTopLeft.X, iHeight, iWidth);
			_log.Debug("end encode");
			return oEncodedArray;
		}

		/// <summary>
		/// Sets the white bit widths and run lengths of the four encoding options.
		/// </summary>
		/// <param name="oEncodingOptions"></param>
		/// <param name="iAverageWhite"></param>
		private static void SetWhiteEncoding(ArrayList oEncodingOptions, int iAverageWhite)
		{
			_log.Debug("start set white");
			// The mean picks a width b: the smallest width of at least 1 whose limit 2^b − 1
			// reaches the mean. Options 0 and 2 get b and options 1 and 3 get b + 1, each with its
			// limit. Example: a mean of 5 falls in 4..7, so options 0 and 2 get 3 bits (limit 7)
			// and options 1 and 3 get 4 bits (limit 15). Every mean of 16384 and above gets 15 and
			// 16 bits.
			if(iAverageWhite < 2)
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 1;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 1;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 2;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 3;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 1;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 1;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 2;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 3;
			}
			else if(iAverageWhite < 4) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 2;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 3;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 3;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 7;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 2;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 3;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 3;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 7;
			}
			else if(iAverageWhite < 8) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 3;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 7;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 4;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 15;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 3;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 7;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 4;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 15;
			}
			else if(iAverageWhite < 16) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 4;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 15;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 5;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 31;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 4;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 15;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 5;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 31;
			}
			else if(iAverageWhite < 32) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 5;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 31;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 6;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 63;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 5;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 31;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 6;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 63;
			}
			else if(iAverageWhite < 64) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 6;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 63;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 7;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 127;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 6;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 63;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 7;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 127;
			}
			else if(iAverageWhite < 128) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 7;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 127;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 8;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 255;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 7;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 127;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 8;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 255;
			}
			else if(iAverageWhite < 256) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 8;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 255;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 9;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 511;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 8;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 255;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 9;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 511;
			}
			else if(iAverageWhite < 512) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 9;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 511;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 10;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 1023;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 9;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 511;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 10;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 1023;
			}
			else if(iAverageWhite < 1024) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 10;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 1023;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 11;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 2047;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 10;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 1023;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 11;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 2047;
			}
			else if(iAverageWhite < 2048) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 11;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 2047;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 12;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 4095;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 11;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 2047;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 12;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 4095;
			}
			else if(iAverageWhite < 4096) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 12;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 4095;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 13;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 8191;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 12;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 4095;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 13;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 8191;
			}
			else if(iAverageWhite < 8192) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 13;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 8191;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 14;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 16383;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 13;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 8191;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 14;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 16383;
			}
			else if(iAverageWhite < 16384) 
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 14;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 16383;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 15;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 32767;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 14;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 16383;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 15;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 32767;
			}
			else
			{
				((cEncodingOption)oEncodingOptions[0]).iWhiteBits = 15;
				((cEncodingOption)oEncodingOptions[0]).iAverageWhite = 32767;
				((cEncodingOption)oEncodingOptions[1]).iWhiteBits = 16;
				((cEncodingOption)oEncodingOptions[1]).iAverageWhite = 65535;
				((cEncodingOption)oEncodingOptions[2]).iWhiteBits = 15;
				((cEncodingOption)oEncodingOptions[2]).iAverageWhite = 32767;
				((cEncodingOption)oEncodingOptions[3]).iWhiteBits = 16;
				((cEncodingOption)oEncodingOptions[3]).iAverageWhite = 65535;
			}
			_log.Debug("end set white");
		}

		/// <summary>
		/// Sets the black bit widths and run lengths of the four encoding options.
		/// </summary>
		/// <param name="oEncodingOptions"></param>
		/// <param name="iAverageBlack"></param>
		private static void SetBlackEncoding(ArrayList oEncodingOptions, int iAverageBlack)
		{
			// Uses the same bands as the white table, but the narrower black field goes to options
			// 0 and 1 and the wider one to options 2 and 3. Together with the white assignment,
			// the four options are narrow/narrow, narrow/wide, wide/narrow and wide/wide
			// (black/white).
			if(iAverageBlack < 2)
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 1; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 1; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 1; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 1; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 2; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 3; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 2; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 3; 
			}
			else if(iAverageBlack < 4) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 2; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 3; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 2; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 3; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 3; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 7; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 3; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 7; 
			}
			else if(iAverageBlack < 8) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 3; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 7; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 3; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 7; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 4; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 15; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 4; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 15; 
			}
			else if(iAverageBlack < 16) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 4; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 15; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 4; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 15; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 5; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 31; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 5; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 31; 
			}
			else if(iAverageBlack < 32) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 5; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 31; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 5; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 31; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 6; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 63; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 6; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 63; 
			}
			else if(iAverageBlack < 64) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 6; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 63; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 6; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 63; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 7; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 127; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 7; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 127; 
			}
			else if(iAverageBlack < 128) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 7; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 127; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 7; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 127; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 8; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 255; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 8; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 255; 
			}
			else if(iAverageBlack < 256) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 8; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 255; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 8; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 255; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 9; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 511; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 9; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 511; 
			}
			else if(iAverageBlack < 512) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 9; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 511; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 9; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 511; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 10; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 1023; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 10; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 1023; 
			}
			else if(iAverageBlack < 1024) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 10; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 1023; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 10; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 1023; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 11; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 2047; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 11; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 2047; 
			}
			else if(iAverageBlack < 2048) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 11; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 2047; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 11; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 2047; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 12; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 4095; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 12; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 4095; 
			}
			else if(iAverageBlack < 4096) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 12; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 4095; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 12; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 4095; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 13; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 8191; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 13; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 8191; 
			}
			else if(iAverageBlack < 8192) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 13; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 8191; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 13; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 8191; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 14; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 16383; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 14; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 16383; 
			}
			else if(iAverageBlack < 16384) 
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 14; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 16383; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 14; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 16383; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 15; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 32767; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 15; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 32767; 
			}
			else
			{
				((cEncodingOption)oEncodingOptions[0]).iBlackBits = 15; 
				((cEncodingOption)oEncodingOptions[0]).iAverageBlack = 32767; 
				((cEncodingOption)oEncodingOptions[1]).iBlackBits = 15; 
				((cEncodingOption)oEncodingOptions[1]).iAverageBlack = 32767; 
				((cEncodingOption)oEncodingOptions[2]).iBlackBits = 16; 
				((cEncodingOption)oEncodingOptions[2]).iAverageBlack = 65535; 
				((cEncodingOption)oEncodingOptions[3]).iBlackBits = 16; 
				((cEncodingOption)oEncodingOptions[3]).iAverageBlack = 65535; 
			}
		}

		/// <summary>
		/// Counts the bits CreateByteArray would write for the given widths and converts them to
		/// bytes. Each token costs one colour bit plus the field width. A run longer than the limit
		/// costs one token per full limit-sized chunk plus one for the remainder. Example: with a
		/// 2-bit black field (limit 3), a black run of 8 splits into 3, 3 and 2, so 3 tokens of 3
		/// bits each, 9 bits in all.
		/// </summary>
		private int GetArraySizeForEncodingMethod(ArrayList oConsecutiveCounts, bool bEncodeBlack, int iBlackBits, int iAverageBlack, int iWhiteBits, int iAverageWhite)
		{
			int iResult = 0;
			int iConsecutive = 0;
			
			for(int i = 0; i < oConsecutiveCounts.Count; i++)
			{
				// bEncodeBlack is a copy of the caller's value, so flipping it here walks the
				// alternating colours without changing Encode's flag.
				if(bEncodeBlack)
				{
					iConsecutive = (int)oConsecutiveCounts[i];
					if(iConsecutive > iAverageBlack)
					{
						while(iConsecutive > iAverageBlack)
						{
							iResult += iBlackBits + 1;
							iConsecutive = iConsecutive - iAverageBlack;
						}
						if(iConsecutive > 0)
						{
							iResult += iBlackBits + 1;
						}
					}
					else
					{
						iResult += iBlackBits + 1;
					}
					bEncodeBlack = false;
				}
				else
				{
					iConsecutive = (int)oConsecutiveCounts[i];
					if(iConsecutive > iAverageWhite)
					{
						while(iConsecutive > iAverageWhite)
						{
							iResult += iWhiteBits + 1;
							iConsecutive = iConsecutive - iAverageWhite;
						}
						if(iConsecutive > 0)
						{
							iResult += iWhiteBits + 1;
						}
					}
					else
					{
						iResult += iWhiteBits + 1;
					}
					bEncodeBlack = true;
				}
			}
			// A fixed 18 bits are added, and (bits + 8) / 8 is rounded to the nearest integer. The
			// figure is therefore close to, but not always equal to, the packed data length, and
			// here it is used only to compare options.
			iResult += 18;
			return Convert.ToInt32(Convert.ToDouble(iResult + 8) / Convert.ToDouble(8));
		}

		/// <summary>
		/// First builds a list of single bits, then packs them most-significant-first into bytes,
		/// then puts a 20-byte header in front. Each token is a colour bit (0 dark, 1 light)
		/// followed by a field of iBlackBits or iWhiteBits bits, most significant first. Because
		/// every token carries its colour, consecutive tokens of one colour add up to one run, and
		/// the first colour needs no header entry.
		/// </summary>
		private byte[] CreateByteArray(ArrayList oConsecutiveCounts, bool bEncodeBlack, int iBlackBits, int iAverageBlack, int iWhiteBits, int iAverageWhite, int iTop, int iLeft, int iHeight, int iWidth)
		{
			byte[] oByteArray = null;
			byte[] oBytes = null;
			int iConsecutive = 0;
			int iBit = 0;
			int iChar = 0;
			int iPosition = 0; 
			ArrayList oOnBytes = new ArrayList();
			ArrayList oOffBytes = new ArrayList();

			_log.Debug("encode");
			for(int i = 0; i < oConsecutiveCounts.Count; i++)
			{
				if(bEncodeBlack)
				{
					iConsecutive = (int)oConsecutiveCounts[i];
					// Long runs are split. Each full chunk is written as a field of all ones,
					// which equals the limit, and the rest, from 1 up to the limit, as a normal
					// field. Example with 2 bits and a run of 8: 0 11, 0 11, 0 10.
					if(iConsecutive > iAverageBlack)
					{
						while(iConsecutive > iAverageBlack)
						{
							oOnBytes.Add(0);
							for(int j = 0; j < iBlackBits; j++)
							{
								oOnBytes.Add(1);
							}
							iConsecutive = iConsecutive - iAverageBlack;
						}
						if(iConsecutive > 0)
						{
							oOnBytes.Add(0);
							for(int j = iBlackBits; j > 0; j--)
							{
								int iBitValue = 1 << (j - 1);
								if((iConsecutive & iBitValue) == iBitValue)
								{
									oOnBytes.Add(1);
								}
								else
								{
									oOnBytes.Add(0);
								}
							}
						}
					}
					else
					{
						// A run within the limit always fits in the field, since the tables make
						// the limit 2^bits − 1.
						oOnBytes.Add(0);
						for(int j = iBlackBits; j > 0; j--)
						{
							int iBitValue = 1 << (j - 1);
							if((iConsecutive & iBitValue) == iBitValue)
							{
								oOnBytes.Add(1);
							}
							else
							{
								oOnBytes.Add(0);
							}
						}
					}
					bEncodeBlack = false;
				}
				else
				{
					// Light runs use the same layout with a leading 1 instead of 0.
					iConsecutive = (int)oConsecutiveCounts[i];
					if(iConsecutive > iAverageWhite)
					{
						while(iConsecutive > iAverageWhite)
						{
							oOnBytes.Add(1);
							for(int j = 0; j < iWhiteBits; j++)
							{
								oOnBytes.Add(1);
							}
							iConsecutive = iConsecutive - iAverageWhite;
						}
						if(iConsecutive > 0)
						{
							oOnBytes.Add(1);
							for(int j = iWhiteBits; j > 0; j--)
							{
								int iBitValue = 1 << (j - 1);
								if((iConsecutive & iBitValue) == iBitValue)
								{
									oOnBytes.Add(1);
								}
								else
								{
									oOnBytes.Add(0);
								}
							}
						}
					}
					else
					{
						oOnBytes.Add(1);
						for(int j = iWhiteBits; j > 0; j--)
						{
							int iBitValue = 1 << (j - 1);
							if((iConsecutive & iBitValue) == iBitValue)
							{
								oOnBytes.Add(1);
							}
							else
							{
								oOnBytes.Add(0);
							}
						}
					}
					bEncodeBlack = true;
				}
			}
			_log.Debug("pack data");
			// Bits fill each byte from bit 7 down to bit 0, and a byte is flushed after its eighth
			// bit whatever its value.
			iBit = 7;
			// Only a 1 bit sets this flag. So a trailing partial byte is written, zero-padded in
			// its low bits, only when it holds a 1, and a tail of only 0 bits adds no byte.
			bool bLeftOver = false;
			for(int j = 0 ; j < oOnBytes.Count; j++)
			{
				if((int)oOnBytes[j] == 1)
				{
					iChar += (1 << iBit);
					bLeftOver = true;
				}
				if(iBit > 0)
				{
					iBit--;
				}
				else
				{
					// iChar is at most 255, so index 0 of BitConverter's bytes is its value on a
					// little-endian machine.
					oOffBytes.Add(BitConverter.GetBytes(iChar)[0]);
					iChar = 0;
					iBit = 7;
					bLeftOver = false;
				}
			}
			if(bLeftOver)
			{
				oOffBytes.Add(BitConverter.GetBytes(iChar)[0]);
			}

			_log.Debug("create byte array");
			// Header layout: top, left, width and height as 4-byte integers, then the white and
			// black field widths as 2 bytes each, all in BitConverter's machine byte order. Data
			// bytes start at offset 20.
			oByteArray = new byte[oOffBytes.Count  + 20];
			oBytes = BitConverter.GetBytes(iTop);
			for(int i = 0; i < 4; i++)
			{
				oByteArray[iPosition] = oBytes[i];
				iPosition++;
			}
			oBytes = BitConverter.GetBytes(iLeft);
			for(int i = 0; i < 4; i++)
			{
				oByteArray[iPosition] = oBytes[i];
				iPosition++;
			}
			oBytes = BitConverter.GetBytes(iWidth);
			for(int i = 0; i < 4; i++)
			{
				oByteArray[iPosition] = oBytes[i];
				iPosition++;
			}
			oBytes = BitConverter.GetBytes(iHeight);
			for(int i = 0; i < 4; i++)
			{
				oByteArray[iPosition] = oBytes[i];
				iPosition++;
			}
			// Only the low two bytes of each width are kept, which covers the 1 to 16 bits the
			// tables produce. The limits are not stored because they follow from the widths as
			// 2^bits − 1.
			oBytes = BitConverter.GetBytes(iWhiteBits);
			oByteArray[iPosition] = oBytes[0];
			iPosition++;
			oByteArray[iPosition] = oBytes[1];
			iPosition++;
			oBytes = BitConverter.GetBytes(iBlackBits);
			oByteArray[iPosition] = oBytes[0];
			iPosition++;
			oByteArray[iPosition] = oBytes[1];
			iPosition++;
			for(int i = 0; i < oOffBytes.Count; i++)
			{
				oByteArray[iPosition] = (byte)oOffBytes[i];
				iPosition++;
			}
			return oByteArray;
		}
	}

}
