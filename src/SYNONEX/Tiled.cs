/*
 * Serializable classes hold a tile map loaded from a data file. TiledMap stores the map and tile
 * sizes and a list of Layer entries. Each Layer carries either a flat list of tile ids in data or
 * a list of TiledObject entries with x and y positions.
 */
using System.Collections.Generic;
using UnityEngine;
namespace SYNONEX
{
    // Tiled
    // https://doc.mapeditor.org/en/stable/
    // https://doc.mapeditor.org/en/stable/reference/tmx-map-format/#map

	[System.Serializable]
	public class TiledMap
	{
		public int height;
		public int width;
		public int tilewidth;
		public int tileheight;
		public int version;
		public Orientation orientation; // 방향

		public int nextobjectid;

		public List<Layer> layers;
	}
    
    [System.Serializable]
    public class Layer
    {
        public string name; // 레이어 이름
        public int width; // 가로 타일 수
        public int height; // 세로 타일 수
        public int layerdepth;
        public bool visible; // 가시 상태

        public float opacity; // 투명도(알파값)
        public LayerType type; // 레이어 타입

        public List<int> data; // 타일 적용을 위한 Data

        public List<TiledObject> objects; // 오브젝트 레이어 

    }

    [System.Serializable]
    public class TiledObject
    {
        public int gid;
        public int id;
        public int height;
        public int width;
        public bool visible;
        public int x;
        public int y;

        public ObjectProperty properties;

        public int index
        {
            get
            {
                // Integer division turns the position into a cell number, with y shifted up one
                // row. For example, x = 24 and y = 36 give x_index 2 and y_index 2, so index is
                // 22. A y below 12 makes y_index -1, which gives a negative index.
                int x_index = x / 12;
                int y_index = y / 12 - 1 ; // offset controll


                return y_index * 10 + x_index;
                
            }
        }
    }
}
