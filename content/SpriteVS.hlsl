// Sprite vertex shader: transforms each vertex by MatrixTransform (VS_CONSTANT_BUFFER, slot b0).
// The input matches VertPosColTex and the input layout that SpriteBatchDistort builds.
cbuffer VS_CONSTANT_BUFFER : register(b0)
{
    float4x4 MatrixTransform;
};

struct VS_INPUT
{
    float3 position : SV_Position;
    float4 color    : COLOR0;
    float2 texCoord : TEXCOORD0;
};

struct VS_OUTPUT
{
    float4 position : SV_Position;
    float4 color    : COLOR0;
    float2 texCoord : TEXCOORD0;
};

VS_OUTPUT main(VS_INPUT input)
{
    VS_OUTPUT output;
    // SharpDX matrices are row-major with row vectors.
    output.position = mul(float4(input.position, 1.0f), MatrixTransform);
    output.color = input.color;
    output.texCoord = input.texCoord;
    return output;
}
