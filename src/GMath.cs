/*
 * Static geometry helpers: grid snapping, signed angle, segment intersection in the XY plane and
 * point-to-line distance.
 */
using UnityEngine;

public class GMath
{
	//Vec
	//Coordinate piecewise snapping
    public static Vector2 PositionSnap(Vector2 pos, float snap)
    {
        // Rounds each coordinate to the nearest multiple of snap: with snap 0.5, x 1.3 gives 2.6,
        // which rounds to 3, so 1.5; Mathf.Round sends exact halves to the even integer.
        float snappedy = snap * Mathf.Round(pos.y / snap);
        float snappedx = snap * Mathf.Round(pos.x / snap);
        return new Vector2(snappedx, snappedy);
    }

    public static Vector3 PositionSnap(Vector3 pos, float snap)
    {
        float snappedy = snap * Mathf.Round(pos.y / snap);
        float snappedx = snap * Mathf.Round(pos.x / snap);
		float snappedz = snap * Mathf.Round(pos.z / snap);
        return new Vector3(snappedx, snappedy, snappedz);
    }



	//Angle
	public static float AngleBetweenVectors(Vector3 vec1, Vector3 vec2) {
		// Angle of vec2-vec1 from +X, negative when vec2 lies below vec1, so vec1 at the origin
		// and vec2 at (0,-1) gives -90.
		Vector3 diference = vec2 - vec1;
		float sign = (vec2.y < vec1.y)? -1.0f : 1.0f;
		return Vector3.Angle(Vector3.right, diference) * sign;
	}

	public static bool LineIntersection(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, out Vector3 intersect3){
		bool b = LineIntersection(new Vector2(p1.x, p1.y), new Vector2(p2.x, p2.y), new Vector2(p3.x, p3.y), new Vector2(p4.x, p4.y), out Vector2 intersect2);
		intersect3 = new Vector3(intersect2.x, intersect2.y, 0);
		return b;
	}

	//Returns false if any two points are identical
	public static bool LineIntersection (Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, out Vector2 intersect2) {
		float p1x = p1.x;
		float p1y = p1.y;
		float p2x = p2.x;
		float p2y = p2.y;
		float p3x = p3.x;
		float p3y = p3.y;
		float p4x = p4.x;
		float p4y = p4.y;

		float d12x = p2x - p1x;
		float d12y = p2y - p1y;
		float d43x = p4x - p3x;
		float d43y = p4y - p3y;
		// mua is the parameter along p3-p4 and mub along p1-p2. For p1(0,0), p2(2,2), p3(0,2),
		// p4(2,0), the denominator is -8, both are 0.5, and the point is (1,1). Parallel segments
		// give a zero denominator, so the parameters fail the range test.
		float mua = (-d12y * (p1x - p3x) + d12x * (p1y - p3y)) / (-d43x * d12y + d12x * d43y);
		float mub = (d43x * (p1y - p3y) - d43y * (p1x - p3x))/ (-d43x * d12y + d12x * d43y);

		// If segments intersect, then return intersection point
		if (mua >= 0.0 && mua <= 1.0 && mub >= 0.0 && mub <= 1.0) {
			float intersectx = p1x + mub * d12x;
			float intersecty = p1y + mub * d12y;

			//no intersection if any two points coincide
			if(p1 == p2 || p1 == p3 || p1 == p4 || p2 == p3 || p2 == p4 || p3 == p4){
				intersect2 = new Vector2(0, 0);
				return false;
			}

			intersect2 = new Vector2(intersectx, intersecty);
			return true;
		}

		intersect2 = new Vector2(0, 0);
		return false;
	}

	//Distance between a point and the line through p1 and p2
	public static float DistanceToLine(Vector3 p1, Vector3 p2, Vector3 point) {
		// For p1 at the origin, p2 (2,0,0) and point (1,3,0), the result is 3; if p1 equals p2,
		// the direction normalizes to zero and the result is 0.
		Vector3 dir = (p2-p1).normalized;
		
		Ray ray = new Ray(p1, dir);
		
		return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
	}


}
