// Sprite pixel shader: the texture at slot 0 times the vertex colour.
Texture2D spriteTexture : register(t0);
SamplerState spriteSampler : register(s0);

float4 main(float4 position : SV_Position, float4 color : COLOR0, float2 texCoord : TEXCOORD0) : SV_Target
{
    return spriteTexture.Sample(spriteSampler, texCoord) * color;
}
