/*
 * A Text that overlays icon Images on '$' placeholders in its rendered text. During tag
 * substitution, I2Image clones an icon and appends a hidden, space-padded '$'. When the mesh is
 * built, GatherIconPositions records the center of each '$' quad. LateUpdate then places and sizes
 * the icons in order, pairing the nth icon with the nth position. OnModifyLocalization marks a new
 * pass so later I2Image calls discard the previous icons first.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UI.Sources;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	namespace Sources
	{

		public class TextWithIcon : Text
		{
			private List<Image> m_icons;
			public float m_imageScalingFactor = 1f;
			public bool m_preserveAspect = true;

		    private List<Vector3> m_positions = new List<Vector3>();
			private float m_fontHeight;
			private float m_fontWidth;

		    private bool m_onModifyLocalizationCalled;
		    private bool m_clearListOnNextLocalize;
		    public int m_imageLeftSpacing;
		    public int m_imageRightSpacing;
			public IconsForText m_iconsForText;
			/// <summary>
			/// Static and shared by all texts: the text currently having tags substituted, set by
			/// callers before a pass.
			/// </summary>
			public static Text m_currentlyPopulatingDynamicText;
		    protected override void OnPopulateMesh(VertexHelper toFill)
			{
				base.OnPopulateMesh(toFill);
				GatherIconPositions(toFill);
			}

			void LateUpdate()
			{
			    // Turned into a pending clear at LateUpdate, so I2Image calls after this frame
			    // first destroy the existing icons.
			    if (m_onModifyLocalizationCalled)
			    {
			        m_onModifyLocalizationCalled = false;
			        m_clearListOnNextLocalize = true;
			    }
				SetIconPositions();
			}

		    public void OnModifyLocalization()
		    {
		        m_onModifyLocalizationCalled = true;
		    }
        
			void GatherIconPositions(VertexHelper toFill)
			{
				List<UIVertex> vbo = new List<UIVertex>();
				toFill.GetUIVertexStream(vbo);

				m_positions.Clear();
				var indexes = getIndexes(this);

				for (int i = 0; i < indexes.Count; ++i)
				{
					Vector3[] charVertices = new Vector3[6];
					// Six stream vertices per character (two triangles), a rich-text tag's characters
					// included, so the string index lines up with the quads while no glyph before the
					// '$' is dropped.
					int bottomIndex = indexes[i] * 6;
					int topIndex = bottomIndex + 6;

					// A '$' whose quad is missing from the stream adds no position, so later icons
					// pair with earlier positions.
					if (topIndex <= vbo.Count)
					{
						int index = 0;
						for (int j = bottomIndex; j < topIndex; j++)
						{
							charVertices[index] = vbo[j].position;

							index++;
							if (index == 6)
							{
								index = 0;
							}
						}
						Vector3 center = CenterOfVectors(charVertices);
						// Shifts the quad center by the pivot's offset from the rect center; with
						// pivot x 0 and width 200, x moves by -100.
						center.x = center.x + ((rectTransform.pivot.x - 0.5f) * rectTransform.rect.width);
						center.y = center.y + ((rectTransform.pivot.y - 0.5f) * rectTransform.rect.height);
					
						m_positions.Add(center);

						// Vertex 0 to 4 spans the quad's height and 0 to 1 its width; the last '$'
						// processed sets the size used for all icons.
						m_fontHeight = Vector3.Distance(charVertices[0], charVertices[4]);
						m_fontWidth = Vector3.Distance(charVertices[0], charVertices[1]);
					}
				}
			}

			void SetIconPositions()
			{
			        if (m_icons != null)
			        {
			            for (int i = 0; i < m_icons.Count; ++i)
			            {
			                if (i < m_positions.Count)
			                {
			                    m_icons[i].rectTransform.anchoredPosition = m_positions[i];
			                    if (m_preserveAspect)
			                    {
			                        // Height follows the font and width scales by the texture's
			                        // width over height: a 64x32 texture, font height 20 and
			                        // factor 1 give 40 by 20.
			                        m_icons[i].rectTransform.sizeDelta = new Vector2(
			                            m_fontHeight *
			                            m_imageScalingFactor*
			                            m_icons[i].mainTexture.width/
			                            m_icons[i].mainTexture.height,
			                            (m_fontHeight) * m_imageScalingFactor);
			                    }
			                    else
			                    {
			                        m_icons[i].rectTransform.sizeDelta = new Vector2(m_fontWidth*m_imageScalingFactor,
			                            m_fontHeight*m_imageScalingFactor);
			                    }
			                    m_icons[i].gameObject.SetActive(true);
			                }
			                else
			                {
			                    // Icons beyond the found positions are hidden, not destroyed.
			                    m_icons[i].gameObject.SetActive(false);
			                }
				        }
			        }
			    
		    }

			Vector3 CenterOfVectors(Vector3[] vectors)
			{
				Vector3 sum = Vector3.zero;
				if (vectors == null || vectors.Length == 0)
				{
					return sum;
				}
				
				for (int i = 0; i < vectors.Length; ++i)
				{
					sum += vectors[i];
				}

                return sum / vectors.Length;
			}

			List<int> getIndexes (Text textObject)
			{
				List<int> indexes = new List<int> ();

				// Every '$' counts, including a literal one not produced by I2Image.
				foreach (Match match in Regex.Matches(textObject.text, "\\$"))
				{
					indexes.Add (match.Index);
				}
				return indexes;
			}

		    public void I2Image(string variable, StringBuilder builder)
			{
		        // A pending clear destroys every previous icon before the first icon of the new
		        // pass is added.
		        if (m_clearListOnNextLocalize && m_icons != null)
		        {
                    for(int i = 0; i < m_icons.Count; ++i)
		            {
		                Destroy(m_icons[i].gameObject);
		            }
		            m_icons.Clear();
		            m_clearListOnNextLocalize = false;
		        }
				if (m_icons == null)
				{
					m_icons = new List<Image> ();
				}

				if (m_iconsForText != null)
				{
					var image = m_iconsForText.CloneImage (variable, this.gameObject);
					if (image != null)
					{
						m_icons.Add (image);
					}
				}

				var leftSpacing = new string(' ', m_imageLeftSpacing);
				var rightSpacing = new string(' ', m_imageRightSpacing);
				
				// The '$' and its padding sit in a fully transparent color tag, so they still take
				// space and vertices while the icon is drawn over them.
				builder.Append("<color=#00000000>" + leftSpacing + "$" + rightSpacing + "</color>");
		    }
		}
	}
}
