using C1.Util.Licensing;

namespace C1Licensing
{
	using System;
	using System.Collections.Generic;

	// This is the license processor of Standard license

	internal class StandardLicenseProcessor
	{
		private const int EVAL_DURATION = 30;

		internal static string GenerateRunTimeKey(ProductLicense productLicense)
		{
			return EncryptKey(productLicense.ProductCode, productLicense.Key);
		}

		internal static string GenerateEvalRuntimeKey()
		{
			DateTime dtLicFileUTCTick = DateTime.UtcNow;
			return EncryptKey("EVAL", dtLicFileUTCTick.Ticks.ToString());
		}

		private static string EncryptKey(string part0, string part1)
		{
			Random rand = new Random();
			// Tab-separated fields: part0, part1, then a random value from 0 to 254.
			string plainTxt = string.Format("{0}\t{1}\t{2}", part0, part1, rand.Next(255));
			return ProductLicense.Encrypt(plainTxt, true);
		}

		internal static int GetEvaluationDaysLeft(List<Guid> productGuids, ref bool isTrialFound)
		{
			int evalDaysPassed = GetEvaluationDaysElapsed(productGuids, ref isTrialFound);
			// Goes negative once more than 30 days have elapsed.
			return EVAL_DURATION - evalDaysPassed;
		}

		private static int GetEvaluationDaysElapsed(List<Guid> productGuids, ref bool isTrialFound)
		{
			DateTime today = DateTime.Today;
			DateTime lastTrailStartDate = DateTime.MinValue;
			bool isFirstFound = false;
			string existingGuid = null;
			bool isLastTrailFound = false;

			if (productGuids != null && productGuids.Count > 0)
			{
				DateTime compareDate = DateTime.MinValue;
				String compareGuid = null;

				foreach (Guid id in productGuids)
				{
					var guidStr = id.ToString().ToUpper();
					DateTime startDate;
					if (DTStorage.GetUtcDateTime(guidStr, out startDate))
					{
						// The latest start date among the GUIDs is kept, along with its GUID.
						if (startDate > compareDate)
						{
							compareDate = startDate;
							compareGuid = guidStr;
						}
					}
					else if (!isFirstFound && DTStorage.GetUtcDateTime(@"today" + guidStr, out startDate))
					{
						isFirstFound = true;
					}
				}

				if (compareGuid != null)
				{
					existingGuid = compareGuid;
					lastTrailStartDate = compareDate;
					isLastTrailFound = true;
					isTrialFound = true;
				}

				if (!isLastTrailFound &&
					isFirstFound)
				{
					isLastTrailFound = true;
				}
			}

			if (isLastTrailFound)
			{
				// Without a stored start date, the start stays at MinValue, so the day count is
				// huge and days left falls far below zero.
				today = existingGuid != null ? DTStorage.GetCurrentUtcDateTime(@"today" + existingGuid, DateTime.MaxValue) : DateTime.MaxValue;
			}
			// The cast drops any fractional day.
			int dinffernece = (int)today.Subtract(lastTrailStartDate).TotalDays;
			return dinffernece;
		}

	}
}
