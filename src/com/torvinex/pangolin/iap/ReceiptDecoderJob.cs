using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;

namespace com.torvinex.pangolin.iap
{
	/// <summary>Reads the transactions out of a purchase token: Base64 of the store's receipt JSON.</summary>
	public class ReceiptDecoderJob
	{
		public class IapReceipt
		{
			public string transactionId;
			public DateTime? cancellationDate;
		}

		private class ReceiptJson
		{
			public string orderId;
			public long? cancellationTime;
		}

		private readonly string token;

		public readonly List<IapReceipt> iapReceipts = new List<IapReceipt>();

		public ReceiptDecoderJob(string token)
		{
			this.token = token;
		}

		/// <summary>Fills iapReceipts; a token that cannot be read gives none.</summary>
		public IEnumerator RunDecode()
		{
			try
			{
				var receipt = JsonReader.Deserialize<ReceiptJson>(Encoding.UTF8.GetString(Convert.FromBase64String(token)));
				iapReceipts.Add(new IapReceipt
				{
					transactionId = receipt.orderId,
					cancellationDate = receipt.cancellationTime.HasValue ? DateUtils.UnixMsToDateTime(receipt.cancellationTime.Value) : (DateTime?)null
				});
			}
			catch (Exception e)
			{
				Logger.WarnCh("iap", "Cannot read the purchase receipt:", e.Message);
			}
			yield break;
		}
	}
}
