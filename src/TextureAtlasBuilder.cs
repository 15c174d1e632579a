/*
 * Packs textures of one compressed or 32-bit format into a single square atlas by copying their
 * raw block data without decoding it. Callers add textures with AddTexture and then call Build.
 * Build sorts them largest first, tries square sizes from 128 to 4096 with a row-based packer, and
 * copies each texture's block rows and mip levels into one shared buffer, using one thread per
 * processor core. It returns the atlas and, for each accepted texture in the order added, its
 * normalized rectangle.
 */
using System;
using UnityEngine;
using System.Threading;
using System.Collections.Generic;

public class TextureAtlasBuilder
{
	private bool m_mipMapped;
	private TextureFormat m_format;

	public struct Entry
	{
		public Texture2D sourceTexture;
		/// <summary>
		/// Add-order position, kept through the size sort so that mappings come back in the order
		/// textures were added.
		/// </summary>
		public int index;
	}
	private List<Entry> m_entries = new List<Entry>();

	/// <summary>
	/// Uses PVRTC_RGBA4 on iPhone and ETC2_RGBA8 elsewhere.
	/// </summary>
	public TextureAtlasBuilder(bool mipMapped)
		: this(Application.platform == RuntimePlatform.IPhonePlayer ? TextureFormat.PVRTC_RGBA4 : TextureFormat.ETC2_RGBA8, mipMapped)
	{
	}

	public TextureAtlasBuilder(TextureFormat format, bool mipMapped)
	{
		m_format = format;
		m_mipMapped = mipMapped;
	}

	public void AddTexture(Texture2D source)
	{
		// Rejected textures are logged and get no entry, and index counts only accepted ones, so
		// later mapping indices shift down.
		if (source.format != m_format)
		{
			Debug.LogErrorFormat("Texture atlassing requires matching texture formats {0} is not {1}", source.name, m_format);
			return;
		}
		if (m_mipMapped && source.width > 1 && source.height > 1 && source.mipmapCount <= 1)
		{
			Debug.LogErrorFormat("Atlas is mip-mapped, but source texture {0} is not!", source.name);
			return;
		}
		m_entries.Add(new Entry { sourceTexture = source, index = m_entries.Count });
	}

	/// <summary>
	/// Places rects left to right in rows, each row as tall as its tallest rounded entry, with
	/// sizes rounded up to whole blocks so every texture starts on a block boundary. Only x and y
	/// are overwritten, so a failed attempt leaves the sizes intact for the next atlas size.
	/// </summary>
	private static bool TryPackRects(int width, int height, int blockW, int blockH, int bytesPerBlock, Vector4[] rects)
	{
		int curX = 0;
		int curY = 0;
		int rowH = 0;
		for (int i = 0; i < rects.Length; i++)
		{
			var rect = rects[i];
			int w = (int)rect.z;
			int h = (int)rect.w;
   		// With blockW 2, a width of 10 rounds to ((10+3)>>2)<<2 = 12.
   		int roundedW = ((w + (1 << blockW) - 1) >> blockW) << blockW;
    	int roundedH = ((h + (1 << blockH) - 1) >> blockH) << blockH;

			if (curX + w > width)
			{ /* Drop down to the next line */
				if (curY + rowH + h > height)
				{
					return false;
				}

				curY += rowH;
				curX = 0;
				rowH = 0;
			}
			else if (curY + h > height)
			{
				return false;
			}

			rects[i] = new Vector4(curX, curY, w, h);
			curX += roundedW;
			if (roundedH > rowH)
			{
				rowH = roundedH;
			}
		}
		return true;
	}

	/// <summary>
	/// Counts significant bits; for a power of two this is its exponent plus one, so 128 gives 8,
	/// the number of mip levels down to 1x1.
	/// </summary>
	private static int Log2(int x)
	{
		int count = 0;
		while (x != 0)
		{
			x >>= 1;
			count++;
		}
		return count;
	}

	public Texture2D Build(out Vector4[] mappings)
	{
		if (m_entries.Count == 0)
		{
			mappings = null;
			return null;
		}

		/* sort the entries from largest to smallest */
		m_entries.Sort((a, b) => (b.sourceTexture.width * b.sourceTexture.height).CompareTo(a.sourceTexture.width * a.sourceTexture.height));

		// AddTexture admits only m_format, so the largest entry's format is the atlas format.
		TextureFormat format = m_entries[0].sourceTexture.format;
		int blockW = 0, blockH = 0;
		int bytesPerBlock = 0;
		// blockW and blockH are log2 of the block size in pixels; ARGB32 leaves them at 0, so each
		// block is one 4-byte pixel.
		switch (format)
		{
		/* 8 bytes per 4x4 block */
		case TextureFormat.DXT1:
		case TextureFormat.ETC2_RGB:
		case TextureFormat.PVRTC_RGB4:
		case TextureFormat.PVRTC_RGBA4:
		case TextureFormat.ETC_RGB4:
			blockW = 2;
			blockH = 2;
			bytesPerBlock = 8;
			break;

		/* 16 bytes per 4x4 block */
		case TextureFormat.DXT5:
		case TextureFormat.ETC2_RGBA8:
			blockW = 2;
			blockH = 2;
			bytesPerBlock = 16;
			break;

		/* 8 bytes per 8x4 block */
		case TextureFormat.PVRTC_RGB2:
		case TextureFormat.PVRTC_RGBA2:
			blockW = 3;
			blockH = 2;
			bytesPerBlock = 8;
			break;

		/* 32 bit format, packed per pixel */
		case TextureFormat.ARGB32:
			bytesPerBlock = 4;
			break;
		}

		int totalArea = 0;

		Vector4[] rects = new Vector4[m_entries.Count];
		for (int i = 0; i < m_entries.Count; i++)
		{
			var entry = m_entries[i];
			var texture = entry.sourceTexture;
			rects[i] = new Vector4(0f, 0f, texture.width, texture.height);
			totalArea += texture.width * texture.height;
		}

		/* find the smallest atlas size that all rects pack into */

		int log2PackSize = 7; /* 128x128 smallest */
		// Sizes 128 through 4096 are tried, and any size whose area is below the total texture
		// area is skipped without packing.
		for (; log2PackSize < 13; log2PackSize++)
		{
			int width = 1 << log2PackSize;
			int height = width;

			int areaOfPackedSlot = width * height;
			if (areaOfPackedSlot < totalArea)
			{
				continue;
			}

			if (TryPackRects(width, height, blockW, blockH, bytesPerBlock, rects))
			{
				break;
			}
		}
		if (log2PackSize == 13)
		{
			Debug.LogError("Atlas can't be big enough for all assets!");
			mappings = null;
			return null;
		}

		Texture2D t = new Texture2D(1 << log2PackSize, 1 << log2PackSize, format, m_mipMapped);

		/* now generate mip layers */

		int numMipLayers = m_mipMapped ? Log2(t.width) > Log2(t.height) ? Log2(t.width) : Log2(t.height) : 1;
		int mipBufSize = 0;
		int[] offsets = new int[numMipLayers];

		for (int i = 0; i < numMipLayers; i++)
		{
			// The shift binds after the addition, giving width >> (blockW + i), the block count of
			// level i, clamped to 1. For a 256 ETC2_RGBA8 atlas, level 0 is 64x64 blocks of 16
			// bytes, or 65536 bytes, and level 1 starts at that offset.
			int w = t.width >> blockW + i; /* step down resolutions as we go */
			if (w < 1)
			{
				w = 1;
			}
			int h = t.height >> blockH + i;
			if (h < 1)
			{
				h = 1;
			}

			offsets[i] = mipBufSize;
			mipBufSize += w * h * bytesPerBlock;
		} /* Now we can calculate the array size, and allocate */

		byte[] blitBuffer = new byte[mipBufSize];
		mappings = new Vector4[m_entries.Count];

		BlitJob[] jobs = new BlitJob[m_entries.Count];
		int numJobs = 0;

		for (int i = 0; i < m_entries.Count; i++)
		{
			/* prepare work and mappings */
			var entry = m_entries[i];
			var texture = entry.sourceTexture;
			var rect = rects[i];
			// Zero-width entries get no job and keep a zero mapping.
			if (rects[i].z <= 0)
			{
				/* skip because source texture has no size at all */
				continue;
			}

			int x = (int)rect.x;
			int y = (int)rect.y;
			

			ref BlitJob job = ref jobs[numJobs++];
			job = new BlitJob
			{
				dest = blitBuffer,
				destW = t.width,
				destH = t.height,
				destX = x,
				destY = y,
				src = texture.GetRawTextureData(),
				srcW = texture.width,
				srcH = texture.height,
				blockW = blockW,
				blockH = blockH,
				bytesPerBlock = bytesPerBlock,
				numMips = Mathf.Min(texture.mipmapCount, numMipLayers),
				mipOffsets = offsets
			};

			// Stored as (left, top, right, bottom) in 0..1 of the atlas, using the unrounded size,
			// at the texture's add-order index.
			mappings[entry.index] = new Vector4(rect.x / t.width, rect.y / t.height, (rect.x + rect.z) / t.width, (rect.y + rect.w) / t.height);
		}

		var threads = new Thread[SystemInfo.processorCount];
		// With 10 jobs on 4 cores, each thread gets 3: ranges 0-3, 3-6, 6-9 and 9-10. With fewer
		// jobs than cores, the trailing ranges are empty.
		int jobsPerThread = (numJobs + SystemInfo.processorCount - 1) / SystemInfo.processorCount; /* Number rounded UP so that all jobs get done */
		for (int i = 0; i < threads.Length; i++)
		{
			if (ens == null)
			{
				ens = BlitTextureJob;
			}
			Thread newThread = new Thread(ens);
			newThread.Start(new BlitJobList
			{
				source = jobs,
				startIdx = i * jobsPerThread,
				endIdx = Mathf.Min((i + 1) * jobsPerThread, numJobs)
			});
			threads[i] = newThread;
		}

		/* wait for blitting to finish */

		for (int i = 0; i < threads.Length; i++)
		{
			// Every thread must finish before the buffer is loaded, since each one writes its own
			// textures' blocks into blitBuffer.
			threads[i].Join();
		}

		/* load raw data into texture */

		t.LoadRawTextureData(blitBuffer);
		// Mips come from the buffer instead of being regenerated, and the CPU-side copy is
		// released.
		t.Apply(false, true); /* make it uneditable after load */

		return t;
	}

	private struct BlitJob
	{
		public byte[] dest;
		public int destW;
		public int destH;
		public int destX;
		public int destY;
		public byte[] src;
		public int srcW;
		public int srcH;
		public int blockW;
		public int blockH;
		public int bytesPerBlock;
		public int numMips;
		public int[] mipOffsets;
	}

	/// <summary>
	/// Copies each source row of blocks to atlas block column x, row y+j, with the atlas stride and
	/// positions halving per level. srcOff walks the source's packed levels and stops once the
	/// source data runs out.
	/// </summary>
	private static void BlitTextureJob(BlitJob job)
	{
		int blockW = job.blockW;
		int blockH = job.blockH;

		var srcW = job.srcW >> blockW;
		var srcH = job.srcH >> blockH;
		var destW = job.destW >> blockW;
		var destX = job.destX >> blockW;
		var destY = job.destY >> blockH;
		byte[] src = job.src;

		int srcOff = 0;
		for (int i = 0; i < job.numMips; i++)
		{
			var w = srcW >> i;
			var h = srcH >> i;
			var d = destW >> i;
			if (w < 1)
			{
				w = 1;
			}
			if (h < 1)
			{
				h = 1;
			}
			if (d < 1)
			{
				d = 1;
			}
			var x = destX >> i;
			var y = destY >> i;

			for (var j = 0; j < h; j++)
			{
				System.Buffer.BlockCopy(src, j * w * job.bytesPerBlock + srcOff, job.dest, ((x + (y + j) * d) * job.bytesPerBlock + job.mipOffsets[i]), job.bytesPerBlock * w);
			}
			srcOff += w * h * job.bytesPerBlock;

			if (srcOff >= src.Length)
			{ /* Hit the end of the texture. Not all textures have mip levels (they're created with mipMapping flags but had none added) */
				break;
			}
		}
	}

	private struct BlitJobList
	{
		public BlitJob[] source;
		public int startIdx;
		public int endIdx;
	}

	private static ParameterizedThreadStart ens;
	private static void BlitTextureJob(object parameter)
	{
		var list = (BlitJobList)parameter;
		for (var i = list.startIdx; i < list.endIdx; i++)
		{
			BlitTextureJob(list.source[i]);
		}
	}

	private static Comparison<Entry> ent;

}
