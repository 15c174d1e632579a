using UnityEngine;
 
// in game, we can click twice near the center to zoom in the middle
// this script untilizes this line of perception and offsets the center of a camera's projection matrix.
// it does this by appropriately offsetting the left right top and bottom values to the same degree
//
// the usual way to offset the perspective, would be to offset shift the actual camera horizonatally, vertically or both
// this works poorly in the game because we combine it with zooming to re-position the camera.
// the camera's movement for offsetting would throw off all zooming in-between, would be hard-nails to calculate
// and generally our centerings / vanishing points are never directly straight ahead, but rather come from an angle
// often times, the vanishing point is the top or the bottom of the object and a camera just moving left or right doesnt fix the line of sight

public class OffsetVanishingPoint  
{  
        // offset will usually be 0.5, 0.5 to "zoom in", but you can also offset it to any place
        public static void SetVanishingPoint(Camera camera, Vector2 perspectiveOffset)
        {
            // Recovers the frustum width and height at the near plane from the current matrix,
            // then rebuilds it shifted. An offset of -0.5 gives a centred frustum because left =
            // -l/2.
            var m = camera.projectionMatrix;
            float l = (2.0f * camera.nearClipPlane / m.m00);
            // Taken from m11, so this is the near-plane height, not a right edge.
            float r = (2.0f * camera.nearClipPlane / m.m11);
            float left = l * (-0.5f - perspectiveOffset.x);
            float right = left + l;
            float bottom = r * (-0.5f - perspectiveOffset.y);
            float top = bottom + r;
            // Each call works from the already offset matrix, but the m00 and m11 it reads are
            // unchanged by the offset, so repeated calls keep the same size.
            camera.projectionMatrix = PerspectiveOffCentre(left, right, bottom, top, camera.nearClipPlane, camera.farClipPlane);
        }
       
        /// <summary>
        /// Standard OpenGL-style off-axis projection with near and far mapped to -1..1.
        /// </summary>
        private static Matrix4x4 PerspectiveOffCentre(float left, float right, float bottom, float top, float near, float far) 
        {
            var m11 = 2.0f*near/(right - left);
            var m22 = 2.0f*near/(top - bottom);
            
            var m13 = (right + left)/(right - left);
            var m23 = (top + bottom)/(top - bottom);
            var m33 = -(far + near)/(far - near);
            
            var m34 = -(2.0f*far*near)/(far - near);
            var m43 = -1;
            
			return new Matrix4x4
            { 
                [0,0] = m11, [0,1] = 0, [0,2] = m13, [0,3] = 0,
                [1,0] = 0, [1,1] = m22, [1,2] = m23, [1,3] = 0,
                [2,0] = 0, [2,1] = 0, [2,2] = m33, [2,3] = m34,
                [3,0] = 0, [3,1] = 0, [3,2] = m43, [3,3] = 0
            };
        }     
}
