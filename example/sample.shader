// A lightmapped wall, a sky and a plain floor.
textures/base/wall
{
	qer_editorimage textures/base/wall.tga
	surfaceparm nomarks
	{
		map $lightmap
	}
	{
		map textures/base/wall.tga
		tcMod scale 2 2
		tcMod rotate 45
	}
}

textures/skies/space // the sky box
{
	skyparms env/space 512 -
	{
		map textures/skies/stars.tga
		tcMod scroll 0.05 0
	}
}

textures/base/floor
{
	{
		map textures/base/floor.tga
	}
}
