namespace Emb
{
	using System;

	/// <summary>
	/// Wraps 64-bit block rounds with a 16-byte key; messages carry an encrypted 8-byte check block
	/// in front so decryption can tell whether the key matched.
	/// </summary>
	public class Cipher
	{
		public unsafe int CriptografaMensagem(byte* chave, byte* ori, byte* des, int num) //Retorna o tamanho da string de saída
																						 // ori = Tamanho multiplo de 8 bytes
																						 // des = Deve ter o mesmo tamanho da origem "ori" mais 8 bytes
																						 // num = Tamanho de origem "ori"
		{
			return EncryptMessage(chave, ori, des, num);
		}

		private unsafe void WriteCheckValue(byte* target)
		{
			target[0] = (byte)'1';
			target[1] = (byte)'E';
			target[2] = (byte)'@';
			target[3] = (byte)'E';
			target[4] = (byte)'7';
			target[5] = (byte)'D';
			target[6] = (byte)'S';
			target[7] = (byte)'T';
		}

		/// <summary>
		/// Output is the encrypted check block followed by each 8-byte source block, so for length
		/// 16 the result is 24 bytes. Length must be a multiple of 8.
		/// </summary>
		private unsafe int EncryptMessage(byte* key, byte* source, byte* destination, int length)
		{
			int offset;
			byte* checkValue = stackalloc byte[30];

			WriteCheckValue(checkValue);
			EncryptBlockWithKey(key, checkValue, destination);

			// Each block is shifted 8 bytes on, past the check block.
			for (offset = 0; offset < length; offset += 8)
			{
				EncryptBlockWithKey(key, source + offset, destination + 8 + offset);
			}

			return (length) + 8;
		}

		public unsafe int DesCriptografaMensagem(byte* chave, byte* ori, byte* des, int num) //Retorna 1 se o bloco de verificação confere, senão 0
																							// ori = Tamanho multiplo de 8 bytes
																							// des = Deve ter o tamanho da origem "ori" menos 8 bytes
																							// num = Tamanho de origem "ori"
		{
			return DecryptMessage(chave, ori, des, num);
		}

		public unsafe void DesCriptografaMensagem2(byte* chave, byte* ori, byte* des, int num)
																								// ori = Tamanho multiplo de 8 bytes
																								// des = Deve ter o mesmo tamanho da origem "ori"
																								// num = Tamanho de origem "ori"
		{
			DecryptBlocks(chave, ori, des, num);
		}

		/// <summary>
		/// Returns 1 only when the first block decrypts to the check value; otherwise returns 0 and
		/// decrypts nothing more.
		/// </summary>
		private unsafe int DecryptMessage(byte* key, byte* source, byte* destination, int length)
		{
			int offset;
			byte* checkValue = stackalloc byte[30];

			// The check block is decrypted into the start of destination only to compare it; the
			// next block overwrites those 8 bytes.
			DecryptBlockWithKey(key, source, destination);
			WriteCheckValue(checkValue);

			if (CompareBytes(checkValue, destination, 8) == 0)
			{
				for (offset = 8; offset < length; offset += 8)
				{
					// Source block 8 lands at destination 0, dropping the check block.
					DecryptBlockWithKey(key, source + offset, destination + offset - 8);
				}
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Decrypts every block with no check block and no offset shift, so destination is as long
		/// as source.
		/// </summary>
		private unsafe void DecryptBlocks(byte* key, byte* source, byte* destination, int length)
		{
			int offset;

			for (offset = 0; offset < length; offset += 8)
			{
				DecryptBlockWithKey(key, source + offset, destination + offset);
			}
		}

		/// <summary>
		/// Fills bytes 4 to 15 only; bytes 0 to 3 hold the caller's key part.
		/// </summary>
		private unsafe void WriteKeyTail(byte* target)
		{
			target[4] = (byte)'P';
			target[5] = (byte)'L';
			target[6] = (byte)'A';
			target[7] = (byte)'C';
			target[8] = (byte)'E';
			target[9] = (byte)'H';
			target[10] = (byte)'O';
			target[11] = (byte)'L';
			target[12] = (byte)'D';
			target[13] = (byte)'E';
			target[14] = (byte)'R';
			target[15] = (byte)'!';
		}

		private unsafe void EncryptBlockWithKey(byte* key, byte* source, byte* destination)
		{
			byte* fullKey = stackalloc byte[30];

			// Four caller bytes plus the 12-byte tail make the 16 bytes read as four UInt32 key
			// words.
			CopyBytes(fullKey, key, 4);
			WriteKeyTail(fullKey); // 16 bytes

			Encode((UInt32*)source, (UInt32*)destination, (UInt32*)fullKey);
		}

		private unsafe void DecryptBlockWithKey(byte* key, byte* source, byte* destination)
		{
			byte* fullKey = stackalloc byte[30];

			CopyBytes(fullKey, key, 4);
			WriteKeyTail(fullKey); // 16 bytes

			Decode((UInt32*)source, (UInt32*)destination, (UInt32*)fullKey);
		}

		private unsafe void Encode(UInt32* source, UInt32* destination, UInt32* key)
		{
			UInt32 left = *source; /* cache first and last elment of block */
			UInt32 right = *(source + 1);
			UInt32 sum = 0; /* sum of deltas, the result of magic form this variable */
			UInt32 rounds;

			UInt32 delta = 0x9e3779b9;

			rounds = 32; /* basic cycles iterations */

			while (rounds-- > 0)
			{ /* usually unwinded */
				// The key word is chosen by the low bits of sum here and by bits 11 to 12 after
				// delta is added.
				left += ((((right << 4) ^ (right >> 5)) + right) ^ (sum + *(key + (sum & 3))));

				sum += delta; /* Magical constant implemented */
				right += ((((left << 4) ^ (left >> 5)) + left) ^ (sum + *(key + ((sum >> 11) & 3))));
			} /* for (..64 cycles..) */
			*(destination + 0) = left;
			*(destination + 1) = right;
		} /* encode() end */

		private unsafe void Decode(UInt32* source, UInt32* destination, UInt32* key)
		{
			UInt32 left = *source; // getting hi, lo
			UInt32 right = *(source + 1);
			// 32 times delta, wrapped to 32 bits, so the sums run back through the encoding
			// values.
			UInt32 sum = 0xc6ef3720;
			UInt32 rounds;

			UInt32 delta = 0x9e3779b9;

			rounds = 32;
			while (rounds-- > 0)
			{
				// Steps undo the encoding in reverse: right first, then sum, then left.
				right -= ((((left << 4) ^ (left >> 5)) + left) ^ (sum + *(key + ((sum >> 11) & 3))));
				sum -= delta;
				left -= ((((right << 4) ^ (right >> 5)) + right) ^ (sum + *(key + (sum & 3))));
			};
			*(destination + 0) = left;
			*(destination + 1) = right;
		} /* decode() end */

		// copy one string to another
		private unsafe void CopyBytes(byte* destination, byte* source, int count)
		{
			byte* from = source;
			byte* to = destination;

			for (int index = 0; index < count; index++)
			{
				*to = *from;
				to++;
				from++;
			}
		}

		unsafe private void CopyString(byte* destination, string source, int count)
		{
			byte* to = destination;

			for (int index = 0; index < count; index++)
			{
				*(to) = (byte)source[index];
				to++;
			}
		}
		/// <summary>
		/// Returns 0 when all bytes match, including when count is 0, and 1 at the first
		/// difference.
		/// </summary>
		private unsafe int CompareBytes(byte* first, byte* second, int count)
		{
			byte* right = second;
			byte* left = first;

			for (int index = 0; index < count; index++)
			{
				if (*(left) != *(right))
					return 1;
				left++;
				right++;
			}
			return 0;
		}

		private unsafe void WriteFixedKey(byte* target)
		{
			target[0] = (byte)'P';
			target[1] = (byte)'L';
			target[2] = (byte)'A';
			target[3] = (byte)'C';
			target[4] = (byte)'E';
			target[5] = (byte)'H';
			target[6] = (byte)'O';
			target[7] = (byte)'L';
			target[8] = (byte)'D';
			target[9] = (byte)'E';
			target[10] = (byte)'R';
			target[11] = (byte)'-';
			target[12] = (byte)'K';
			target[13] = (byte)'E';
			target[14] = (byte)'Y';
			target[15] = (byte)'-';
		}

		// Externos
		public unsafe void Criptografar(byte* ori, byte* des)
		{
			// Single 8-byte block with a fixed 16-byte key and no check block.
			byte* key = stackalloc byte[30];

			WriteFixedKey(key);

			this.Encode(((UInt32*)ori), ((UInt32*)des), ((UInt32*)key));
		}

		public unsafe void Descriptografar(byte* ori, byte* des)
		{
			byte* key = stackalloc byte[30];

			WriteFixedKey(key);

			this.Decode(((UInt32*)ori), ((UInt32*)des), ((UInt32*)key));
		}
	}
}
