/*
 * Draws a radar chart as a flat polygon mesh with iCorner points. Each point sits on its own spoke
 * at a distance proportional to its value. Start sets the radius and angle step, builds the mesh
 * with a triangle fan, and then starts a coroutine that sets every value to 100 after five
 * seconds. SetChart scales each value between iMinValue and fMax.
 */
using UnityEngine;
using System.Collections;


// Mesh
public class MeshRadarChart : MonoBehaviour 
{

	[SerializeField]	int iCorner		= 4;
	[SerializeField]	int iDiameter		= 200;

	[SerializeField]	bool bAutoMaxValue	= true;
	[SerializeField]	int iMaxValue		= 100;

	[SerializeField]	int iMinValue		= 0;

	[SerializeField]	MeshFilter mFilter;

	Mesh mesh;
	float fRadius		= 100;
	float fMax;

	Vector3[] vertices;
	float fAngleUnit;
	

	void Start()
	{
		fRadius		= iDiameter / 2.0f;
		
		// For example, 4 corners give spokes 90 degrees apart.
		fAngleUnit		= 360.0f / iCorner;
		
		// In auto mode fMax stays unset until SetChart takes the largest value.
		if( bAutoMaxValue == false )
		{
			fMax	= iMaxValue;
		}
		
		// Mesh 
		mesh			= new Mesh();
		mFilter.mesh		= mesh;
		
		vertices		= new Vector3[iCorner];
		mesh.vertices	= vertices;
		
		mesh.uv		= new Vector2[] { new Vector2(0, 0),
										 new Vector2(0, 1),
										 new Vector2(1, 1),
										 new Vector2(1, 0) };
		mesh.triangles	= CalcTriangle( iCorner );


		StartCoroutine( ChangeChart() );
	}
	
	
	IEnumerator ChangeChart()
	{
		yield return YieldInstructionCache.WaitForSeconds( 5.0f );
		
		int[] ivalues		= new int[ iCorner ];
		for( int k=0; k<iCorner; k++ )
		{
			ivalues[k]		= 100;
		}
		
		SetChart( ivalues );
	}
	
	


	public void SetChart( int[] ivalues )
	{
		// iCorner
		if( ivalues.Length != iCorner )		return;
		
		if( bAutoMaxValue )
		{
			fMax	= Mathf.Max( ivalues );
		}
		float frange		= fMax - iMinValue;
		
		
		for( int k=0; k<iCorner; k++ )
		{
			float fangle	= k * fAngleUnit;
			// The 90-degree offset puts the first point straight up. With 4 corners, k=3 gives
			// 360, which wraps to 0.
			fangle				+= 90;
			if( fangle >= 360 )		fangle	-= 360;
			fangle				*= Mathf.Deg2Rad;
			
			// With min 0, max 100 and a value of 50, the rate is 0.5, so on a 200 diameter the
			// point sits 50 units out. If the range is zero or less, every point collapses to the
			// centre.
			float frate			= frange > 0 ? ( ivalues[k] - iMinValue ) / frange : 0;
			float fx			= fRadius * frate * Mathf.Cos( fangle );
			float fy			= fRadius * frate * Mathf.Sin( fangle );
			vertices[k].x		= fx;
			vertices[k].y		= fy;
			
			mesh.vertices		= vertices;
		}
	}
	
	
	public void SetChartAtIndex( int index, int ivalue )
	{
	}
	
	
	// UV
	Vector2[] CalcUV( int icorner )
	{
		Vector2[] uv		= new Vector2[icorner];
		return uv;
	}
	
	int[] CalcTriangle( int icorner )
	{
		// A fan around vertex 0 needs n-2 triangles. For 4 corners this gives 0,1,2 and 0,2,3.
		int[] tri			= new int[ (icorner-2) * 3 ];
		
		int i				= 2;
		
		for( int k=0; k<tri.Length; k=k+3 )
		{
			tri[k+0]			= 0;
			tri[k+1]			= i-1;
			tri[k+2]			= i;
			i++;
		}
		
		return tri;
	}


}
