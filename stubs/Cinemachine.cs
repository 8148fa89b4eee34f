// Stand-in for Cinemachine: a virtual camera that keeps an offset from Follow and looks at LookAt.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public Transform Follow;
        public Transform LookAt;

        void LateUpdate()
        {
            if (Follow != null) transform.position = Follow.position + new Vector3(0, 1, -4);
            if (LookAt != null) transform.LookAt(LookAt.position);
        }
    }
}
