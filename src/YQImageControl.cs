/*
 * Lets the user scale and rotate the focused image from myImageList with two fingers, and in the
 * editor the Space key shrinks it by one step. Each frame compares the two touches with the
 * positions and angle stored in the previous frame. The change in distance drives the scale and
 * the change in angle drives a world-space rotation. On a frame where either finger begins, only
 * that stored state is reset, so a new touch causes no jump.
 */
using UnityEngine;

using System.Collections.Generic;
public class YQImageControl : MonoBehaviour {

	public static YQImageControl Instance = null;


	public List<Transform> myImageList;
	public Vector3 oldEulerAngle{get;set;}

	Transform myImage;
	Touch oldTouch1; //上次触摸点1(手指1) 
	Touch oldTouch2; //上次触摸点2(手指2) 
	float oldTouchAngle;  
	float newTouchAngle; 

	bool Flip=false;
	bool changeAngle=false;


	float maxSize =1.5f;

	string logStr;

	void Awake()
	{
		Instance = this;
	}

	// Use this for initialization
	void Start () {
		
		// Start needs at least one entry in myImageList; the first entry gets the focus, and its
		// rotation is kept for ResetButtonClick.
		myImage = myImageList[0];

		oldEulerAngle = myImage.eulerAngles;

	}
	
	public void SetFocus(Transform trans)
	{
		foreach(Transform temp in myImageList){
			if(trans.name == temp.name){
				myImage = trans;					
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
		{
			if (Input.GetKeyDown(KeyCode.Space))
			{         
				float  scale= -1.0f/3;

				Vector3 oldKeyScale = myImage.localScale;
				Vector3 newKeyScale = new Vector3(oldKeyScale.x+scale, oldKeyScale.y+scale, oldKeyScale.z);
				// A step that would leave the open range 0.3 to maxSize is dropped, not clamped.
				// Starting from 1.0, Space gives 0.667, then 0.333, and the next step to 0 is
				// refused. z is carried over unchanged, so it must already lie inside the range.
				if(newKeyScale.x>0.3f && newKeyScale.y>0.3f && newKeyScale.z>0.3f && newKeyScale.x<maxSize && newKeyScale.y<maxSize && newKeyScale.z<maxSize)
				{
					myImage.localScale = newKeyScale; 
				}

			}      
		}

		if (Input.touchCount != 2) { 
			return; 
		} 

		Touch newTouch1 = Input.GetTouch(0); 
		Touch newTouch2 = Input.GetTouch(1); 


		if (Flip) 
		{ 
			newTouchAngle = VectorAngle(newTouch2.position, newTouch1.position);    
		}      
		else
		{
			newTouchAngle = VectorAngle(newTouch1.position, newTouch2.position);    
		}           



		// When Flip changed on a touch-began frame, the baseline angle is taken on this frame
		// instead, measured with the new argument order, so the rotation does not jump.
		if (changeAngle)
		{

			oldTouchAngle =newTouchAngle;
			changeAngle=false;
		}



		if (newTouch2.phase == TouchPhase.Began || newTouch1.phase == TouchPhase.Began) 
		{ 
			//相当于上次触摸为0，即防止手指2移动，手指1不动，放大缩小比例突变问题 
			oldTouch2 = newTouch2; 
			oldTouch1 = newTouch1; 

			bool preFlip=Flip;

			if(newTouch2.position.y<newTouch1.position.y){
				//防止图片在触碰时，手指重叠情况下，图片跳到另外一个角度
				Flip=true;  //为了防止0度和360度之间切换造成图片突然旋转360度
			}
			else{
				Flip=false;
			}

			if(preFlip!=Flip){
				changeAngle=true;
			}
			else{
				oldTouchAngle=newTouchAngle;
			}

			return; 
		} 

		//计算出上次两个触摸点的距离，以及本次的距离，进行比较，来虚拟放大缩小倍数  
		float oldDistance = Vector2.Distance(oldTouch1.position, oldTouch2.position); 
		float newDistance = Vector2.Distance(newTouch1.position, newTouch2.position);     

        //两个距离之差，为正表示放大手势， 为负表示缩小手势   
        float offset = newDistance - oldDistance;      

        //放大因子， 一个像素按 1/300倍来算(300可调整)     
        float scaleFactor = offset / 300f;   
        // With the 1/300 factor, fingers spreading apart by 60 pixels add 0.2 to x and y.
        Vector3 oldScale = myImage.localScale;
        Vector3 newScale = new Vector3(oldScale.x+scaleFactor, oldScale.y+scaleFactor, oldScale.z);


        if(newScale.x>0.3f && newScale.y>0.3f && newScale.z>0.3f && newScale.x<maxSize && newScale.y<maxSize && newScale.z<maxSize)
        {
        	myImage.localScale = newScale; 
        }

        float angle = newTouchAngle-oldTouchAngle;
        logStr=angle.ToString();
		// The image turns by five times the change in angle, about the world back axis.
		myImage.Rotate(Vector3.back* angle * 5, UnityEngine.Space.World);
		oldTouch1 = newTouch1; 
		oldTouch2 = newTouch2;  
		oldTouchAngle=newTouchAngle;
	}

	void OnGUI()
	{
	}

	float  VectorAngle(Vector2 from,Vector2 to) 
	{ 
		//返回 from-to之间带正负的角度 
		float angle;      

		Vector3 cross = Vector3.Cross(from, to);   
		angle = Vector2.Angle(from, to); 

		// Vector2.Angle is unsigned, from 0 to 180. The sign comes from the z of the cross product
		// of the two screen positions, so a counterclockwise turn from 'from' to 'to' gives a
		// negative result.
		return (cross.z > 0 ? -angle : angle); 
	}
	
	public void ResetButtonClick(){
		//将图片，缩放重置为原始大小 恢复角度为原始角度
		myImage.localScale= new Vector3(1.0f,1.0f,1.0f);
		myImage.eulerAngles = oldEulerAngle;
	}
}
