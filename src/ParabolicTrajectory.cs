/*
 * Computes a two-leg flight from start to end through a raised apex at constant speed. The
 * constructor places the apex along the horizontal start-end line and derives each leg's time;
 * Update moves linearly toward the apex while lifeTime is below the first leg's time, then steps
 * toward end each frame, re-reading end from the target's transform when a target view was given.
 */
using System;
using UnityEngine;

    class ParabolicTrajectory
    {
        private float tu;
        private float td;
        private Vector3 up;
        private Vector3 start;
        private Vector3 end;
        private bool fallDown = false;
        private Vector3 position;
    	private PersonDataReceiver target;
    	private float speed;
        public ParabolicTrajectory(Vector3 start, Vector3 end, uLink.NetworkView targetView, float speed)
        {
            this.start = start;
            this.end = end;
		   this.speed = speed;
    		
		   if (targetView != null)
		   {
			  target = targetView.GetComponent<PersonDataReceiver>();
		   }
            Vector2 s = new Vector2(start.x, start.z);
            Vector2 e = new Vector2(end.x, end.z);
            Vector2 m = e - s;
            m.Normalize();

            Vector2 d = e - s;
            float dn = d.magnitude;
            // ct is the time to cover the horizontal distance, so (ct / 2) * speed is half that
            // distance; the apex rises a quarter of the distance above start.y and sits at the
            // horizontal midpoint pulled back toward start by a tenth of it. Example: start
            // (0,0,0), end (10,0,0), speed 5 give apex (4, 2.5, 0).
            float ct = dn / speed;

            float uy = start.y + 0.5f * ((ct / 2) * speed);
            Vector2 m3 = s + m * ((ct / 2f) * speed);
            up = new Vector3(m3.x, uy, m3.y) - 0.2f * dn / 2 * new Vector3(m.x, 0, m.y);
            var v1 = up - start;
            var v2 = end - up;
            // Leg times are the straight-line leg lengths divided by speed.
            tu = v1.magnitude / speed;
            td = v2.magnitude / speed;
        }

        public Vector3 Update(float lifeTime, ref bool beginDown, ref bool hitTarget)
        {
    		if (target != null)
    		{
    			end = target.transform.position;
    		}
		
            bool prevDown = false;
            if (lifeTime < tu)
            {
                var direction = up - start;
                direction.Normalize();
                position = start + direction * lifeTime * speed;
                fallDown = false;
            }
            else
            {
                // The descent steps from the last position rather than along a fixed line, so it
                // follows a moving target; hitTarget is set within about 0.07 units (squared
                // 0.005) or when the next step would pass end.
                var direction = end - position;
                if (direction.sqrMagnitude < 0.005f)
                {
                    hitTarget = true;
                }
                else
                {
                    direction.Normalize();
                    Vector3 nextPosition = position + direction * Time.deltaTime * speed;
                    Vector3 toEnd = end - nextPosition;
                    float dot = Vector3.Dot(direction, toEnd);
                    if (dot > 0f)
                    {
                        position += direction * Time.deltaTime * speed;
                    }
                    else
                    {
                        hitTarget = true;
                    }
                }
                fallDown = true;
            }
    		
            if (!prevDown && fallDown)
            {
                beginDown = true;
            }
            prevDown = fallDown;
    		
    		return position;
        }

        public float UpTime
        { 
            get { return tu; } 
        }

        public float DownTime
        { 
            get { return td; } 
        }

        public Vector3 Up
        {
            get { return up; }
        }

        public Vector3 Start
        { 
            get { return start; } 
        }

        public Vector3 End
        {
            get { return end; }
        }
    }
