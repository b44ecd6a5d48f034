/*
 * Shows one grid as a row of UI widgets. InitGrid reads the grid's seven elements: the first five
 * become number texts and the last two choose sign sprites loaded from Resources. Disable fades
 * one ball's image.
 */
using Calvovo.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Calvovo.UI
{
    public class GridRowController : MonoBehaviour
    {
		[SerializeField]
        private List<Text> numbers;

        [SerializeField]
        private List<Image> signs;

        [SerializeField]
        private List<GameObject> balls;

        [SerializeField]
        private Text score;

        public List<Text> Numbers
        {
            get { return this.numbers; }
        }

        public List<Image> Signs
        {
            get { return this.signs; }
        }

        public List<GameObject> Balls
        {
            get { return this.balls; }
        }

        public Text Score
        {
            get { return this.score; }
        }

        public void InitGrid(Grid grid)
        {
            for (int i = 0; i < 7; ++i)
            {
                this.SetBallIcon(this, grid.GetElement(i), i);
            }
        }

		private void SetBallIcon(GridRowController obj, int id, int index)
		{
			// Indexes 5 and 6 go to Signs[0] and Signs[1], and the sprite file name is the element
			// minus one. For example, element 3 at index 6 loads "Textures/UI/signs/2" into
			// Signs[1].
			if (index >= 5)
			{
				obj.Signs[index - 5].sprite = Resources.Load<Sprite>("Textures/UI/signs/" + (id - 1));
			}
			else
			{
				obj.Numbers[index].text = id + string.Empty;
			}
		}

		public void Disable(int index)
		{
			// Multiplying a white tint by alpha 0.2 leaves the image's colours as they are and
			// makes it mostly transparent.
			this.Balls[index].GetComponentInChildren<Image>().color = new Color(1f, 1f, 1f, 0.2f);
		}
    }
}
