/*
 * Product record for the same site. GetBrief reads the name, link and price from a listing tile
 * and leaves the verdict to the base class. RefreshDetails loads the product page and fills price,
 * images and description; it reports success only when at least one image link exists.
 */
using System;
using MiroLix.Search.HtmlParser;
using MiroLix.Net;
using MiroLix.Diagnostics;

namespace MiroLix.Search.Dhgate
{
	//Class (商品情報)
	internal class DhgateRecord : Record
	{
		public DhgateRecord(ISearch engin) : base(engin) { }

		public DhgateRecord(HtmlNode node, ISearch engin) : this(engin) { }

		/// <summary>
		/// 簡単情報取得
		/// </summary>
		/// <param name="node">HtmlNode</param>
		/// <returns>成功、失敗</returns>
		public override bool GetBrief(HtmlNode node)
		{
			// Field parsing errors are only logged, so base.GetBrief always decides the result,
			// using whatever fields were set before any failure.
			try
			{
				//Name and Link //pro-title
				HtmlNode _nodeName = node.SelectSingleNode(".//*[@class = \"pro-title\"]//a[@href]");
				if (_nodeName != null)
				{
					_name = HtmlDoc.Decode(_nodeName.InnerText);
					_link = _nodeName.Attributes["href"].Value;
				}
				//Price//pricewrap
				HtmlNode _nodePrice = node.SelectSingleNode(".//*[@class = \"pricewrap\"]//span");
                if (_nodePrice != null)
                {
                    // Prices are parsed with US rules. For "US $12.34 - 15.67", spaces are removed
                    // and the match stops at the hyphen, giving "12.34".
                    _price = Currency.GetValue(_nodePrice.InnerText, Nation.UnitedStates );
                }
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			return base.GetBrief(node);
		}
		/// <summary>
		/// リンク情報取得
		/// </summary>
		/// <returns>成功、失敗</returns>
		public override bool RefreshDetails()
		{
			try
			{
				// Any fetch or parse exception is logged, and the result still depends on the
				// images gathered before it.
				HtmlDocument _doc = htmldoc.Get(Uri, "UTF-8");
				HtmlNode body = _doc.DocumentNode.SelectSingleNode("//html[1]//body[1]");

				// A price found on the product page replaces the one taken from the listing tile.
				_GetPrice(body);//Price
				_GetImages(body);//Images
				_GetDescription(body);//Description
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
			return (ImageLinks.Count > 0);
		}

		private void _GetPrice(HtmlNode body)
		{
			try
			{
				//<div class="unit-price"><span itemprop="price">
				HtmlNode node = body.SelectSingleNode(".//*[@class = \"unit-price\"] ");
				if (node != null)
				{
					_price = Currency.GetValue(node.InnerText.Trim(), Nation.UnitedStates);

				}
				else { Debug.WriteLine("Price Error"); }
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
		}

		private void _GetImages(HtmlNode body)
		{
			try
			{
				HtmlNode _nodeImage = body.SelectSingleNode(".//div[@id = \"firstBImage\"]//img[@src]");
				if (_nodeImage != null)
				{
					// The main image is added before the thumbnails, so it comes first in the
					// list.
					_imageUri.Add(_nodeImage.Attributes["src"].Value);//必ず取る
				}

				HtmlNodeCollection _nodeImages = body.SelectNodes(".//*[@id = \"simgList\"]//*[@b-init]");
				if (_nodeImages != null)
				{
					foreach (HtmlNode _node in _nodeImages)
					{
						// Thumbnails whose b-init value is already in the list are skipped,
						// including one that repeats the main image.
						if (!_imageUri.Exists(t => t.Equals(_node.Attributes["b-init"].Value)))
						{
							_imageUri.Add(_node.Attributes["b-init"].Value);
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
		}

		private void _GetDescription(HtmlNode body)
		{
			try
			{
				HtmlNode _node = body.SelectSingleNode(".//div[@class = \"description\"]//*[@class = \"shortdes\"]");
				if (_node != null)
				{
					_description = HtmlDoc.Decode(_node.InnerText);
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine(e.ToString());
			}
		}
	}
}
