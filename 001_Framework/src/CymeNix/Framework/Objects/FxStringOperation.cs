namespace CymeNix.Framework.Objects
{
	using System;
	
	/// <summary>
	/// Static class for managing strings representing different instances of data.
	/// </summary>
	public static class FxStringOperation
	{
		/// <summary>
		/// Convert a time in UTC VS-version time_t format. (Seconds since 1 January 1970)
		/// </summary>
		/// <param name="time">DateTime to convert</param>
		/// <returns>decimal with double precision (s+10^-3)</returns>
		public static decimal ConvertDateTimeToUTCVSTimeStampDecimal(DateTime time)
		{
			decimal lRet = 0;
		
			DateTime time2 = time.ToUniversalTime();
			// The epoch has Kind Unspecified and is subtracted as raw ticks. Dividing by 10000
			// truncates to whole milliseconds. For example, 00:00:01.2345 UTC gives 1234 ms, which
			// becomes 1.234.
			long lTimeMs = time2.Ticks - new DateTime(1970,1,1).Ticks;
			lTimeMs /= 10000;
				
			lRet = Convert.ToDecimal(lTimeMs);
			lRet /= 1000;
				
			return lRet;
		}

        /// <summary>
        /// Returns number of seconds from 1970
        /// </summary>
        /// <param name="time">DateTime to convert</param>
        /// <returns>Rounded number of seconds.</returns>
        public static long ConvertDateTimeToUTCVSTimeStampLong(DateTime time)
        {
            DateTime time2 = time.ToUniversalTime();
            long lTimeMs = time2.Ticks - new DateTime(1970, 1, 1).Ticks;
            lTimeMs /= 10000;

            decimal decRet = Convert.ToDecimal(lTimeMs);
            decRet /= 1000;

            // Decimal Math.Round rounds halves to even: 2.5 s gives 2 and 3.5 s gives 4.
            return Convert.ToInt64(Math.Round(decRet));
        }

		/// <summary>
		/// Convert string representing a date in UTC VS-version time_t format. (Seconds since 1 January 1970)
		/// </summary>
		/// <param name="timeStamp">String dateTime to convert</param>
		/// <returns>Converted DateTime</returns>
		public static DateTime ConvertStringTimeStampToDateTime(string timeStamp)
		{
			// Unparseable or empty input becomes 0, that is 1970-01-01, not now. Now is returned
			// only if AddTicks throws. For example, "86400" gives 1970-01-02 with Kind
			// Unspecified.
			DateTime time = DateTime.Now;
			try
			{
				long val = FxStringOperation.ConvertStringToLong(timeStamp,0);			
				time = new DateTime(1970,1,1).AddTicks(val * 10000000);			
			}
			catch
			{
				;
			}
			return time;
		}

		/// <summary>
		/// Convert string to long.
		/// </summary>
		/// <param name="strValue">String to convert.</param>
		/// <param name="noneValue">Value if none is returned.</param>
		/// <returns>Converted value.</returns>
		public static long ConvertStringToLong(string strValue, long noneValue)
		{
			long res = noneValue;
			try
			{				
				if (!string.IsNullOrEmpty(strValue))
				{
					// Parsed with the current culture. Format errors and overflow return
					// noneValue.
					res = Convert.ToInt64(strValue);
				}
			}
			catch
			{
				;
			}

			return res;
		}

        /// <summary>
        /// Convert object to int.
        /// </summary>
        /// <param name="objValue">Object to convert.</param>
        /// <param name="noneValue">Value if none is returned.</param>
        /// <returns>Converted value.</returns>
        public static int ConvertObjectToInt(object objValue, int noneValue)
        {
            int res = noneValue;
            try
            {
                if (objValue != null)
                {
                    res = Convert.ToInt32(objValue);
                }
            }
            catch
            {
                ;
            }

            return res;
        }
        /// <summary>
        /// Convert object to long.
        /// </summary>
        /// <param name="objValue">Object to convert.</param>
        /// <param name="noneValue">Value if none is returned.</param>
        /// <returns>Converted value.</returns>
        public static long ConvertObjectToLong(object objValue, long noneValue = 0)
        {
            long res = noneValue;
            try
            {
                if (objValue != null)
                {
                    res = Convert.ToInt64(objValue);
                }
            }
            catch
            {
                ;
            }

            return res;
        }
        /// <summary>
        /// Convert object to ulong.
        /// </summary>
        /// <param name="objValue">Object to convert.</param>
        /// <param name="noneValue">Value if none is returned.</param>
        /// <returns>Converted value.</returns>
        public static ulong ConvertObjectToulong(object objValue, ulong noneValue)
        {
            ulong res = noneValue;
            try
            {
                if (objValue != null)
                {
                    res = Convert.ToUInt64(objValue);
                }
            }
            catch
            {
                ;
            }

            return res;
        }

		/// <summary>
		/// Convert string to int.
		/// </summary>
		/// <param name="strValue">String to convert.</param>
		/// <param name="noneValue">Value if none is returned.</param>
		/// <returns>Converted value.</returns>
		public static int ConvertStringToInt(string strValue, int noneValue)
		{
			int res = noneValue;
			try
			{
				// "unknown", "none" and "n/a", in any case, count as missing and return noneValue.
				if (!string.IsNullOrEmpty(strValue) &&
					strValue.ToLower()!= "unknown" && 
					strValue.ToLower() != "none" &&
					strValue.ToLower() != "n/a")
				{
					res = Convert.ToInt32(strValue);
				}
			}
			catch
			{
				;
			}

			return res;
		}
        /// <summary>
        /// Convert string to decimal.
        /// </summary>
        /// <param name="strValue">String to convert.</param>
        /// <param name="noneValue">Value if none is returned.</param>
        /// <returns>Converted value.</returns>
        public static decimal ConvertStringToDecimal(string strValue, decimal noneValue)
        {
            decimal res = noneValue;
            try
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    res = Convert.ToDecimal(strValue);
                }
            }
            catch
            {
                ;
            }

            return res;
        }

        /// <summary>
		/// Convert string to float.
		/// </summary>
		/// <param name="strValue">String to convert.</param>
		/// <param name="noneValue">Value if none.</param>
		/// <returns>Converted value.</returns>
		public static float ConvertStringToFloat(string strValue, float noneValue)
		{
			float res = noneValue;
			try
			{
				System.Globalization.NumberFormatInfo fmt = new System.Globalization.NumberFormatInfo();
				// A comma anywhere makes the comma the decimal separator, so "1,5" and "1.5" both
				// give 1.5.
				if (!string.IsNullOrEmpty(strValue) && strValue.IndexOf(',')>=0)
				{
					fmt.NumberDecimalSeparator = ",";
				}
				else
				{
					fmt.NumberDecimalSeparator = ".";
				}

				if (!string.IsNullOrEmpty(strValue))
				{
					res = Convert.ToSingle(strValue,fmt);
				}
			}
			catch
			{
				;
			}

			return res;
		}

        /// <summary>
        /// Convert string to short.
        /// </summary>
        /// <param name="strValue">String to convert.</param>
        /// <param name="noneValue">Value if none.</param>
        /// <returns>Converted value.</returns>
        public static short ConvertStringToShort(string strValue, short noneValue)
        {
            short res = noneValue;
            try
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    res = Convert.ToInt16(strValue);
                }
            }
            catch
            {
                ;
            }

            return res;
        }



		/// <summary>
		/// Convert Freq to string.
		/// </summary>
		/// <param name="freq">String to convert.</param>
		/// <returns>String.</returns>
		public static string ConvertFrequenceToString(string freq)
		{
			string res = "";
			// freq is a period in milliseconds. "norec", empty, unparseable and "-1" are returned
			// unchanged.
			double index = (freq == "norec")? -1.0 : ConvertStringToDouble(freq,-1.0);
		
			if (!string.IsNullOrEmpty(freq) && index != -1.0)
			{
				// Minimum frecuency 1 ms
				index = Math.Max(1.0,index);

				// Periods below 1 ms count as 1 ms. For example, 250 gives "4 ips", 2000 gives "30
				// ipm" and 120000 gives "30 iph". Anything above one hour gives "-- ips".
				if (index <= 1000.0) // Max 1 Sec
				{
					res = Math.Round(1000.0 / index).ToString() + " ips";
				}
				else if (index <= (1000.0*60.0)) // 1 Min
				{
					res = Math.Round((60000.0 / index)).ToString() + " ipm";
				}
				else if (index <= (1000.0*60.0*60.0)) // 1 Hour
				{
					res = Math.Round((3600000.0 / index)).ToString() + " iph";
				}
				else // More than 1 hour
				{
					res = "-- ips";
				}
				
			}
			else
			{
				res = freq;
			}
			return res;
		}

		/// <summary>
		/// Convert Object to DateTime.
		/// </summary>
		/// <param name="obj">String to convert.</param>
		/// <param name="noneValue">Value if none.</param>
		/// <returns>Converted value.</returns>
		public static DateTime ConvertObjectToDateTime(object obj, DateTime noneValue)
		{
			DateTime res = noneValue;
			try
			{
				// A null obj yields DateTime.MinValue, not noneValue.
				res = Convert.ToDateTime(obj);
			}
			catch
			{
				res = noneValue;
			}

			return res;
		}


		/// <summary>
		/// Convert string to double.
		/// </summary>
		/// <param name="strValue">String to convert.</param>
		/// <param name="noneValue">Value if none.</param>
		/// <returns>Converted value.</returns>
		public static double ConvertStringToDouble(string strValue, double noneValue)
		{
			double res = noneValue;
			try
			{
				if (!string.IsNullOrEmpty(strValue))
				{
					res = Convert.ToDouble(strValue);
				}
			}
			catch
			{
				;
			}

			return res;
		}

		/// <summary>
		/// Convert a string formated as a date in a number of sliped parts (number or axis)
		/// </summary>
		/// <param name="date">Date string to convert.</param>
		/// <param name="strFormat">Expected date format.</param>
		/// <param name="throwException">True to rethrow conversion errors.</param>
		/// <returns>Converted DateTime.</returns>
		public static DateTime ConvertStringdateFormatToDatetime(string date, string strFormat, bool throwException)
		{
			// Pads one-digit fields with a leading zero so two-digit formats match. For example,
			// "5/3/2020 7:8" becomes "05/03/2020 07:08". Empty input, or failure with
			// throwException false, returns DateTime.Now.
			string strRes = date;
			DateTime dtRes = DateTime.Now;
			if (!string.IsNullOrEmpty(date))
			{
				try
				{
					string tmp = date;
					int separatorCount = 0;
					int counter = 0;
					for (int idx=0; idx<tmp.Length; idx++)
					{
						// A space also counts as a date separator, so the hour is field 3 and the
						// minute is field 4.
						if (tmp[idx] == '-' || tmp[idx] == ' ' || tmp[idx] == '/' || 
							tmp[idx] == System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.DateSeparator[0] || 
							tmp[idx]== System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator[0]) 
						{
							//need two digits
							switch(separatorCount)
							{
								case 0: //day
									if (counter == 1)
									{
										tmp = tmp.Insert(idx-1,"0");
										idx++;
									}
								break;

								case 1: //month
									if (counter == 1)
									{
										tmp = tmp.Insert(idx-1,"0");
										idx++;
									}
								break;

								case 2: //year
									if (counter == 1)
									{
										tmp = tmp.Insert(idx-1,"0");
										idx++;
									}
								break;					
							}
						
							counter= 0;
							separatorCount++;
						}
						else if (tmp[idx] == ':' || tmp[idx] == System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.TimeSeparator[0] || 
							tmp[idx]== System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator[0])
						{
							switch(separatorCount)
							{
								case 3: //hour
									if (counter == 1)
									{
										tmp = tmp.Insert(idx-1,"0");
										idx++;
									}
								break;

								case 4: //min
									if (counter == 1)
									{
										tmp = tmp.Insert(idx-1,"0");
										idx++;
									}
								break;					
							}

							counter = 0;
							separatorCount++;
						}
						else
						{
							counter++;
						}

					}

					//last value
					if (counter==1)
					{
						// A one-digit final field, such as the seconds, gets its zero before its
						// last character.
						tmp=tmp.Insert(tmp.Length-1,"0");
					}
				
					strRes = tmp; 
				}
				catch 
				{
					// With throwException false, a padding error leaves the input unpadded for the
					// parse attempts below.
					if (throwException) throw;
					;
				}

				try
				{
					string paramTemp = strRes;
					// The input's '/' and ':' are replaced by the current culture's separators,
					// which ParseExact expects wherever the format has '/' or ':'.
					paramTemp=paramTemp.Replace("/",System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator);
					paramTemp=paramTemp.Replace(":",System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator);
					dtRes = DateTime.ParseExact(paramTemp, strFormat, System.Globalization.CultureInfo.CurrentCulture);
				}
				catch
				{
					// Fallbacks parse the padded text unchanged, first with the UI culture, then
					// with the current culture.
					try
					{
						dtRes = DateTime.ParseExact(strRes, strFormat, System.Globalization.CultureInfo.CurrentUICulture);	
					}
					catch
					{
						try
						{
							dtRes = DateTime.ParseExact(strRes, strFormat, System.Globalization.CultureInfo.CurrentCulture);	
						}
						catch
						{
							if (throwException) throw;
						}
					}
				}
			}

			return dtRes;
		}

		/// <summary>
		/// returns str + toAdd, but, if need it, with a comma and space: ", ".
		/// </summary>
		/// <param name="str">Initial string.</param>
		/// <param name="toAdd">Text to localize and append.</param>
		/// <returns>Combined string.</returns>
		public static string AddStrWithComas(string str,  string toAdd)
		{
			// The separator is added only when str already has text. A null str is treated as
			// empty.
			if (!String.IsNullOrEmpty(str))
			{
				str += ", ";
			}
			// toAdd is localized before it is appended.
			str += FxFramework.Framework.Translator.GetLocalizedString(toAdd);
			return str;
		}        
	}
}
