/*
 * Reads chart layout and colors from a style XmlDocument and scales them to a display size. The
 * constructor parses the Size, Background, Title, Plotarea, Legend and ImageMap children of the
 * Style element into fields and into the TitleInfo, PlotInfo and Legend objects. Width and height
 * percentages, default 1, scale the pixel values. ResetSize then picks a Large, Medium or Small
 * preset from the width percentage, or a proportional layout when no range matches, such as zero.
 * The chosen size in mySize drives the label and legend height helpers.
 */
using System;
using System.Xml;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
	public class StyleSheet
	{
		/// <summary>
		/// style document
		/// </summary>
		private XmlDocument styleDoc;
		/// <summary>
		/// Scale factors for every pixel value read or set; 1 leaves values unchanged and leads to
		/// the Large preset.
		/// </summary>
		private double m_WidthPercent = 1;
		private double m_HeightPercent = 1;
		private int m_WidthPixel;
		private int m_HeightPixel;

		private int m_BgColor;
		private int m_EdgeColor;
		private TitleInfo m_TitleInfo;
		private PlotInfo m_PlotInfo;
		private Legend m_Legend;

		private string m_MapUrl;
		private string m_MapTitle;
		private string m_QueryFormat;

		private string m_Message;

		/// <summary>
		/// Set by the preset methods; GetLabelHeight, GetLegendHeight and NumOfLegendPerRow branch
		/// on it.
		/// </summary>
		private ChartSize mySize = ChartSize.Large;
		/// <summary>
		/// The three layout objects must exist before ReadSheet runs, because it writes into them.
		/// doc must not be null, since ReadSheet reads its OuterXml.
		/// </summary>
		public StyleSheet(XmlDocument doc)
		{
			styleDoc = doc;

			m_PlotInfo = new PlotInfo();
			m_Legend = new Legend();
			m_TitleInfo = new TitleInfo();

			ReadSheet();
		}

		/// <summary>
		/// Stores the new percentages and parses the whole style document again, so the Size
		/// attributes are scaled afresh from their XML values and the colors are read again.
		/// </summary>
		public void ResetSheet(double widthPercent, double heightPercent)
		{
			m_WidthPercent = widthPercent;
			m_HeightPercent = heightPercent;
			ReadSheet();
		}

		public int Width
		{
			get
			{
				return m_WidthPixel;
			}
			set
			{
				// Stores the value times the width percentage, so 800 at 0.5 becomes 400; the
				// getter returns the scaled value.
				m_WidthPixel = System.Convert.ToInt32(m_WidthPercent * value);
			}
		}
		public int Height
		{
			get
			{
				return m_HeightPixel;
			}
			set
			{
				m_HeightPixel = System.Convert.ToInt32(m_HeightPercent * value);
			}
		}
		public int BgColor
		{
			get
			{
				return m_BgColor;
			}
			set
			{
				m_BgColor = value;
			}
		}
		public int EdgeColor
		{
			get
			{
				return m_EdgeColor;
			}
			set
			{
				m_EdgeColor = value;
			}
		}

		public TitleInfo TitleInfos
		{
			get
			{
				return m_TitleInfo;
			}
			set
			{
				m_TitleInfo = value;
			}
		}
		public PlotInfo PlotAreaInfo
		{
			get
			{
				return m_PlotInfo;
			}
			set
			{
				m_PlotInfo = value;
			}
		}
		public Legend LegendInfo
		{
			get
			{
				return m_Legend;
			}
			set
			{
				m_Legend = value;
			}
		}
		public string ImageMapTitle
		{
			get
			{
				return m_MapTitle;
			}
			set
			{
				m_MapTitle = value;
			}
		}
		public string ImageMapURL
		{
			get
			{
				return m_MapUrl;
			}
			set
			{
				m_MapUrl = value;
			}
		}
		public string ImageMapQueryFormat
		{
			get
			{
				return m_QueryFormat;
			}
			set
			{
				m_QueryFormat = value;
			}
		}
		public string ErrorMessage
		{
			get
			{
				return m_Message;
			}
		}

		/// <summary>
		/// Scales the current pixel values by the new percentages, not by the change between old
		/// and new, then applies a preset again. Example: 750 px at 0.5 gives 375, and ResetSize
		/// then chooses Medium, which sets 360.
		/// </summary>
		public void ResetSize(double widthPercent, double heightPercent)
		{
			m_WidthPercent = widthPercent;
			m_HeightPercent = heightPercent;
			m_WidthPixel = RecountByWidthPercentage(m_WidthPixel);
			m_HeightPixel = RecountByHeightPercentage(m_HeightPixel);
			ResetSize();
		}

		/// <summary>
		/// Works like the overload above but starts from the given pixel values instead of the
		/// current ones.
		/// </summary>
		public void ResetSize(int width, int heigh, double widthPercent, double heightPercent)
		{
			m_WidthPixel = width;
			m_HeightPixel = heigh;

			m_WidthPercent = widthPercent;
			m_HeightPercent = heightPercent;

			m_WidthPixel = RecountByWidthPercentage(m_WidthPixel);
			m_HeightPixel = RecountByHeightPercentage(m_HeightPixel);
			ResetSize();
		}
		/// <summary>
		/// Reset Size for LandScape Enlargement
		/// </summary>
		/// <param name="widthPercent"></param>
		/// <param name="heightPercent"></param>
		public void ResetSizeForLandScape(double widthPercent, double heightPercent)
		{
			m_WidthPercent = widthPercent;
			m_HeightPercent = heightPercent;
			m_WidthPixel = RecountByWidthPercentage(m_WidthPixel);
			m_HeightPixel = RecountByHeightPercentage(m_HeightPixel);
			// The landscape preset always applies and overwrites the pixel values just scaled.
			SetMediumForLandScape();
		}
		/// <summary>
		/// Scales the given pixels by the percentages already stored, then applies the preset
		/// again.
		/// </summary>
		public void ResetPixel(int width, int heigh)
		{
			m_WidthPixel = width;
			m_HeightPixel = heigh;

			m_WidthPixel = RecountByWidthPercentage(m_WidthPixel);
			m_HeightPixel = RecountByHeightPercentage(m_HeightPixel);
			ResetSize();
		}
		/// <summary>
		/// These three ratios are used only by the proportional branch at the end.
		/// </summary>
		private void ResetSize()
		{
			double plotLeftRatio = 0.05;
			double remainWiderRatio = 0.9;
			double plotHigherRatio = 0.6;

			// Only the width percentage decides: 0.7 and above is Large, 0.4 up to 0.7 is Medium,
			// and above 0 up to 0.4 is Small. Each preset overwrites m_WidthPixel and
			// m_HeightPixel with fixed sizes, so pixel values scaled beforehand are discarded. The
			// height percentage plays no part in the choice.
			if ((m_WidthPercent >= 0.7))
			{
				SetLarge();
			}
			else if ((m_WidthPercent >= 0.4) && (m_WidthPercent < 0.7))
			{
				SetMedium();
			}
			else if ((m_WidthPercent > 0) && (m_WidthPercent < 0.4))
			{
				SetSmall();
			}
			else
			{
				// Proportional layout: the plot starts 15 px plus 5% of the width from the left
				// and 5% of the height from the top. Its width is 90% of the width minus 20 px and
				// its height is 60% of the height. The legend sits at 80% of the height, aligned
				// with the plot. Font sizes grow by 5 times the width percentage.
				m_PlotInfo.Left = 15 + System.Convert.ToInt32(m_WidthPixel * plotLeftRatio);

				m_PlotInfo.Top = System.Convert.ToInt32(m_HeightPixel * plotLeftRatio);

				m_PlotInfo.Width = System.Convert.ToInt32(m_WidthPixel * remainWiderRatio) - 20;

				m_PlotInfo.Height = System.Convert.ToInt32(m_HeightPixel * plotHigherRatio);

				m_TitleInfo.FontSize = 5 + RecountDoubleByWidthPercentage(5);

				m_Legend.Left = m_PlotInfo.Left;

				m_Legend.Top = System.Convert.ToInt32(m_HeightPixel * 0.8);

				m_Legend.FontSize = 4 + RecountDoubleByWidthPercentage(5);
			}
		}

		/// <summary>
		/// Presets ignore the style document: each fixes pixel size, title and legend font sizes,
		/// plot rectangle and legend position. Small is 260 by 350.
		/// </summary>
		private void SetSmall()
		{
			mySize = ChartSize.Small;

			m_WidthPixel = 260;
			m_HeightPixel = 350;

			m_TitleInfo.FontSize = 8;

			m_PlotInfo.Left = 35;
			m_PlotInfo.Top = 20;
			m_PlotInfo.Width = 180;
			m_PlotInfo.Height = 180;

			m_Legend.FontSize = 7;
			m_Legend.Left = 10;
			m_Legend.Top = 270;
		}
		private void SetMedium()
		{
			mySize = ChartSize.Medium;

			m_WidthPixel = 360;
			m_HeightPixel = 450;

			m_TitleInfo.FontSize = 9;

			m_PlotInfo.Left = 30;
			m_PlotInfo.Top = 25;
			m_PlotInfo.Width = 300;
			m_PlotInfo.Height = 260;

			m_Legend.FontSize = 8;
			m_Legend.Left = 10;
			m_Legend.Top = 270;
		}
		/// <summary>
		/// Set Medium for LandScape Enlargement
		/// </summary>
		private void SetMediumForLandScape()
		{
			// Shares Medium's font sizes and plot offsets but uses the Large width of 750 with
			// plot width 675, at a 400 px height.
			mySize = ChartSize.Medium;

			m_WidthPixel = 750;
			m_HeightPixel = 400;

			m_TitleInfo.FontSize = 9;

			m_PlotInfo.Left = 30;
			m_PlotInfo.Top = 25;
			m_PlotInfo.Width = 675;
			m_PlotInfo.Height = 230;

			m_Legend.FontSize = 8;
			m_Legend.Left = 10;
			m_Legend.Top = 270;
		}
		private void SetLarge()
		{
			mySize = ChartSize.Large;

			m_WidthPixel = 750;
			m_HeightPixel = 600;

			m_TitleInfo.FontSize = 10;

			m_PlotInfo.Left = 30;
			m_PlotInfo.Top = 30;
			m_PlotInfo.Width = 675;
			m_PlotInfo.Height = 450;

			m_Legend.FontSize = 9;
			m_Legend.Left = 10;
			m_Legend.Top = 510;
		}
		/// <summary>
		/// Height per legend item by size: 10 items give 84 on Large, 82 on Medium and 62 on Small,
		/// rounded to the nearest integer.
		/// </summary>
		public int GetLabelHeight(int MaxItemNum)
		{
			switch (mySize)
			{
				case ChartSize.Large:
					{
						return System.Convert.ToInt32(MaxItemNum * 8.4);
					}
				case ChartSize.Medium:
					{
						return System.Convert.ToInt32(MaxItemNum * 8.2);
					}
				case ChartSize.Small:
					{
						return System.Convert.ToInt32(MaxItemNum * 6.2);
					}
				default:
					{
						return System.Convert.ToInt32(MaxItemNum * 8.4);
					}
			}
		}
		/// <summary>
		/// Large, and any size not listed, lays legend items out two per row, which matches
		/// GetLegendHeight halving the count for Large.
		/// </summary>
		public int NumOfLegendPerRow
		{
			get
			{
				switch (mySize)
				{
					case ChartSize.Small:
					case ChartSize.Medium:
						{
							return 1;
						}
					case ChartSize.Large:
					default:
						{
							return 2;
						}
				}
			}
		}
		public int GetLegendHeight(int MaxItemNum)
		{
			int max = MaxItemNum;
			switch (mySize)
			{
				case ChartSize.Large:
					{
						// Integer division drops an odd item: 5 items become 2, giving 2 * 15 + 30
						// = 60. For comparison, 5 items give 5 * 13 + 20 = 85 on Medium and 5 * 10
						// + 20 = 70 on Small.
						max = max / 2;
						return System.Convert.ToInt32(max * 15) + 30;
					}
				case ChartSize.Medium:
					{
						return System.Convert.ToInt32(max * 13) + 20;
					}
				case ChartSize.Small:
					{
						return System.Convert.ToInt32(max * 10) + 20;
					}
				default:
					{
						max = max / 2;
						return System.Convert.ToInt32(max * 15) + 30;
					}
			}
		}
		/// <summary>
		/// Does nothing for an empty document or one without a top-level Style element. Each child
		/// element and attribute is optional and leaves its field unchanged when absent.
		/// </summary>
		private void ReadSheet()
		{
			if (styleDoc.OuterXml.Length > 0)
			{
				if (styleDoc.SelectSingleNode("Style") != null)
				{
					try
					{
						// With the default percentage of 1, ResetSize selects Large, which
						// replaces the width and height just read. They only survive when the
						// percentage reaches the proportional branch.
						XmlNode tempNode = styleDoc.SelectSingleNode("Style/Size");

						if (tempNode != null)
						{
							if (tempNode.Attributes["width"] != null)
							{
								m_WidthPixel = RecountByWidthPercentage(tempNode.Attributes["width"].Value);
							}
							if (tempNode.Attributes["height"] != null)
							{
								m_HeightPixel = RecountByHeightPercentage(tempNode.Attributes["height"].Value);
							}

							ResetSize();
						}

						tempNode = styleDoc.SelectSingleNode("Style/Background");
						if (tempNode != null)
						{
							if (tempNode.Attributes["bgcolor"] != null)
							{
								// Colors are hexadecimal with no prefix, so FF0000 parses to
								// 16711680. A leading # or 0x makes int.Parse throw
								// FormatException.
								m_BgColor = int.Parse(tempNode.Attributes["bgcolor"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}

							if (tempNode.Attributes["edgecolor"] != null)
							{
								m_EdgeColor = int.Parse(tempNode.Attributes["edgecolor"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}
						}

						tempNode = styleDoc.SelectSingleNode("Style/Title");
						if (tempNode != null)
						{
							if (tempNode.Attributes["font"] != null)
							{
								m_TitleInfo.Font = tempNode.Attributes["font"].Value;
							}

							if (tempNode.Attributes["color"] != null)
							{
								m_TitleInfo.Color = int.Parse(tempNode.Attributes["color"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}

							if (tempNode.Attributes["bgcolor"] != null)
							{
								m_TitleInfo.BgColor = int.Parse(tempNode.Attributes["bgcolor"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}
						}

						tempNode = styleDoc.SelectSingleNode("Style/Plotarea");
						if (tempNode != null)
						{
							if (tempNode.Attributes["altbgcolor"] != null)
							{
								m_PlotInfo.AltBgColor = int.Parse(tempNode.Attributes["altbgcolor"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}

							if (tempNode.Attributes["bgcolor"] != null)
							{
								m_PlotInfo.BgColor = int.Parse(tempNode.Attributes["bgcolor"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}

							if (tempNode.Attributes["edgecolor"] != null)
							{
								m_PlotInfo.EdgeColor = int.Parse(tempNode.Attributes["edgecolor"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}

						}

						tempNode = styleDoc.SelectSingleNode("Style/Legend");
						if (tempNode != null)
						{
							if (tempNode.Attributes["style"] != null)
							{
								// Matched without regard to case; any other value leaves the
								// legend orientation as it was.
								if (tempNode.Attributes["style"].Value.ToUpper() == "VERTICAL")
								{
									m_Legend.Vertiacl = true;
								}
								else if (tempNode.Attributes["style"].Value.ToUpper() == "HORIZONTAL")
								{
									m_Legend.Vertiacl = false;
								}
							}

							if (tempNode.Attributes["font"] != null)
							{
								m_Legend.Font = tempNode.Attributes["font"].Value;
							}

							if (tempNode.Attributes["bgcolor"] != null)
							{
								m_Legend.BgColor = int.Parse(tempNode.Attributes["bgcolor"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}
							if (tempNode.Attributes["edgecolor"] != null)
							{
								m_Legend.EdgeColor = int.Parse(tempNode.Attributes["edgecolor"].Value, System.Globalization.NumberStyles.AllowHexSpecifier);
							}

						}

						tempNode = styleDoc.SelectSingleNode("Style/ImageMap");

						if (tempNode != null)
						{
							if (tempNode.Attributes["url"] != null)
							{
								m_MapUrl = tempNode.Attributes["url"].Value;
							}

							if (tempNode.Attributes["title"] != null)
							{
								m_MapTitle = tempNode.Attributes["title"].Value;
							}

							if (tempNode.Attributes["queryformat"] != null)
							{
								m_QueryFormat = tempNode.Attributes["queryformat"].Value;
							}

						}

					}
					catch (NullReferenceException ne)
					{
						// Only NullReferenceException is caught; its message is kept for
						// ErrorMessage before the exception is thrown again. Parse failures
						// propagate without setting m_Message.
						m_Message = ne.Message;
						throw ne;
					}
				}
			}
		}
		private int RecountByWidthPercentage(int value)
		{
			// Convert.ToInt32 rounds halves to the even integer: 5 at 0.5 gives 2, while 7 at 0.5
			// gives 4.
			return System.Convert.ToInt32(value * m_WidthPercent);
		}
		private int RecountByHeightPercentage(int value)
		{
			return System.Convert.ToInt32(value * m_HeightPercent);
		}

		private int RecountByWidthPercentage(string xmlValue)
		{
			// int.Parse accepts only whole numbers, so an attribute such as 50% or 12.5 throws
			// FormatException, which ReadSheet's catch does not handle.
			int xmlint = int.Parse(xmlValue);
			return System.Convert.ToInt32(xmlint * m_WidthPercent);
		}
		private int RecountByHeightPercentage(string xmlValue)
		{
			int xmlint = int.Parse(xmlValue);
			return System.Convert.ToInt32(xmlint * m_HeightPercent);
		}

		private double RecountDoubleByWidthPercentage(int value)
		{
			return System.Convert.ToDouble(value * m_WidthPercent);
		}
		private double RecountDoubleByHeightPercentage(int value)
		{
			return System.Convert.ToDouble(value * m_HeightPercent);
		}
	}
}
