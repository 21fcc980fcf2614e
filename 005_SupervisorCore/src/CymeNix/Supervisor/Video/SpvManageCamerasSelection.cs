/*
 * Keeps the list of selected cameras as FxReference items and shows the selection on an FxTree by
 * changing node styles: Configured or Tour for selected cameras, and Normal when they are removed
 * or cleared. Tree must be assigned before any method that changes the list, since each of them
 * restyles nodes through it.
 */
namespace CymeNix.Supervisor.Video
{
	using System ;
	using System.Collections ;
	using CymeNix.Framework ;
	using CymeNix.Framework.Security ;
	using CymeNix.Framework.UI ;
	using CymeNix.Supervisor.Objects ;

	public class SpvManageCamerasSelection
	{
		/// <summary>
		/// Can hold duplicates, because AddCameraToList does not check for them.
		/// </summary>
		private ArrayList														selectedCameras								= null;
		private FxTree															tree										= null;

        public SpvManageCamerasSelection()
        {
            selectedCameras                                         = new ArrayList();
        }

		public ArrayList SelectedCameras
		{
			get
			{
				return selectedCameras;
			}
			set
			{
				// Clears the current list first; ClearCamerasList empties that same list instance,
				// so any caller still holding it sees it emptied. Cameras in the new list are
				// always styled Configured, never Tour.
				if(selectedCameras != value)
				{
					ClearCamerasList();
					selectedCameras						= value;

					if(selectedCameras != null)
					{
						foreach(FxReference camera in selectedCameras)
						{
							if(camera != null)
							{
								IFxNode node				= (SpvCamera)camera.GetObject();
								tree.ChangeNodeStyle(node, NodeStyles.Configured);
							}
						}
					}
				}
			}
		}

		public FxTree Tree
		{
			get
			{
				return tree;
			}
			set
			{
				tree					= value;
			}
		}

        /// <summary>
        /// Cleans the list of selected video cameras and restore the style of its graphical representation on the tree of nodes.
        /// </summary>
        public void ClearCamerasList()
        {
            // A null or empty list is left untouched.
            if (selectedCameras != null && selectedCameras.Count > 0)
            {
                foreach (FxReference camera in selectedCameras)
                {
                    if (camera != null)
                    {
                        IFxNode node        = (SpvCamera)camera.GetObject();
                        tree.ChangeNodeStyle(node, NodeStyles.Normal);
                    }
                }
                selectedCameras.Clear();
            }
        }

        /// <summary>
        /// Removes a camera and restore the style of its graphical representation on the tree of nodes.
        /// </summary>
        /// <param name="camera"></param>
        public void RemoveCameraFromList(FxReference camera)
        {
            if (camera != null)
            {
                // ArrayList.Remove removes only the first occurrence. If a duplicate remains, the
                // node keeps the Configured style.
                selectedCameras.Remove(camera);
                SpvCamera camerastyle = camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                IFxNode node = camerastyle;
                if (selectedCameras.Contains(camera)==false)
                    tree.ChangeNodeStyle(node, NodeStyles.Normal);
                else
                    tree.ChangeNodeStyle(node, NodeStyles.Configured);
            }
        }

        /// <summary>
        /// Adds a camera to the list of selected cameras.
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="isTour"></param>
        public void AddCameraToList(FxReference camera, bool isTour)
        {
            if (camera != null)
            {
                SpvCamera camerastyle = camera.GetExcerpt(typeof(SpvCamera)) as SpvCamera;
                IFxNode node = camerastyle;
                // The node is styled before the camera is added. Tour style applies only when
                // isTour is true.
                tree.ChangeNodeStyle(node, isTour == true ? NodeStyles.Tour : NodeStyles.Configured);
                selectedCameras.Add(camera);
            }
        }
	}
}
