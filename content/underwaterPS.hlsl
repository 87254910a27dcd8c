// Underwater pixel shader over the whole scene. CBUFFER_PS at b0: below waterTop (0 is the top of the
// screen, 1 the bottom) the scene is bent by waves that move with timer; justDistort set to 1 gives the
// distortion only, otherwise the water is also tinted.
cbuffer CBUFFER_PS : register(b0)
{
    float timer;
    float waterTop;
    int justDistort;
    float padding;
};

Texture2D sceneTexture : register(t0);
SamplerState sceneSampler : register(s0);

float4 main(float4 position : SV_Position, float4 color : COLOR0, float2 texCoord : TEXCOORD0) : SV_Target
{
    if (texCoord.y < waterTop)
        return sceneTexture.Sample(sceneSampler, texCoord) * color;

    float depth = texCoord.y - waterTop;
    float2 wave = float2(sin(texCoord.y * 60.0f + timer * 0.2f), cos(texCoord.x * 40.0f + timer * 0.15f)) * 0.004f;
    float4 scene = sceneTexture.Sample(sceneSampler, texCoord + wave) * color;
    if (justDistort != 0)
        return scene;

    float4 water = float4(0.1f, 0.35f, 0.55f, 1.0f);
    return lerp(scene, scene * water, saturate(0.4f + depth * 2.0f));
}
