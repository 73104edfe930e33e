#!/usr/bin/env python3
# Makes Resources/Resource.designer.cs from Resources/ and Library/Resources/ the way an Android
# build does: aapt numbers the resources (R.java), this turns R.java into the C# Resource classes.
# Needs Debian's aapt and android-framework-res (apt-get install aapt android-framework-res).
# Run from anywhere: python3 BradeLin/tools/resource_designer.py
import os, re, shutil, subprocess, tempfile

APP = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
FRAMEWORK = '/usr/share/android-framework-res/framework-res.apk'
SOURCES = [(os.path.join(APP, 'Resources'), 'BradeLin'), (os.path.join(APP, 'Library', 'Resources'), 'BradeLin.Library')]
CLASSES = {'string': 'String', 'drawable': 'Drawable', 'raw': 'Raw', 'color': 'Color', 'style': 'Style', 'array': 'Array'}
FILE_KINDS = ('drawable', 'raw')

work = tempfile.mkdtemp()
res = os.path.join(work, 'res')
original = {}            # lower-case file resource name -> name as written in the repo
owned = {}               # namespace -> set of (kind, name) that the folder defines
for src, ns in SOURCES:
    owned[ns] = set()
    for kind in os.listdir(src):
        folder = os.path.join(src, kind)
        if not os.path.isdir(folder):
            continue
        os.makedirs(os.path.join(res, kind), exist_ok=True)
        for f in sorted(os.listdir(folder)):
            name, ext = os.path.splitext(f)
            if kind in FILE_KINDS:
                # Android wants lower-case file names; the C# names keep the repo's spelling.
                original[name.lower()] = name
                owned[ns].add((kind, name))
                shutil.copy(os.path.join(folder, f), os.path.join(res, kind, name.lower() + ext))
            else:
                text = open(os.path.join(folder, f), encoding='utf-8').read()
                for m in re.finditer(r'<(string|color|style|string-array)\s+name="([^"]+)"', text):
                    owned[ns].add(({'string-array': 'array'}.get(m.group(1), m.group(1)), m.group(2)))
                text = re.sub(r'@(drawable|raw)/(\w+)', lambda m: '@%s/%s' % (m.group(1), m.group(2).lower()), text)
                open(os.path.join(res, kind, f), 'w', encoding='utf-8').write(text)

manifest = open(os.path.join(APP, 'Properties', 'AndroidManifest.xml'), encoding='utf-8').read()
manifest = re.sub(r'@(drawable|raw)/(\w+)', lambda m: '@%s/%s' % (m.group(1), m.group(2).lower()), manifest)
open(os.path.join(work, 'AndroidManifest.xml'), 'w', encoding='utf-8').write(manifest)
gen = os.path.join(work, 'gen')
os.makedirs(gen)
subprocess.run(['aapt', 'package', '-f', '-m', '-M', os.path.join(work, 'AndroidManifest.xml'), '-S', res,
                '-I', FRAMEWORK, '-J', gen], check=True)

rjava = open(subprocess.run(['find', gen, '-name', 'R.java'], capture_output=True, text=True).stdout.split()[0]).read()
ids = {}                 # kind -> [(name, id)]
for block in re.finditer(r'public static final class (\w+) \{(.*?)\n    \}', rjava, re.S):
    kind = block.group(1)
    for m in re.finditer(r'public static final int (\w+)=(0x[0-9a-f]+);', block.group(2)):
        name = original.get(m.group(1), m.group(1)) if kind in FILE_KINDS else m.group(1)
        ids.setdefault(kind, []).append((name, int(m.group(2), 16)))

out = ['// Made by BradeLin/tools/resource_designer.py from Resources/ and Library/Resources/ (aapt ids).',
       '// Do not edit by hand: change the resource files and run the script again.', '']
for _, ns in SOURCES:
    out += ['namespace %s' % ns, '{', '  public partial class Resource', '  {']
    for kind, cls in CLASSES.items():
        entries = [(n, v) for n, v in ids.get(kind, []) if (kind, n) in owned[ns]]
        if not entries:
            continue
        out += ['    public partial class %s' % cls, '    {']
        out += ['      public const int %s = %d; // 0x%08x' % (n, v, v) for n, v in entries]
        out += ['    }', '']
    if out[-1] == '':
        out.pop()
    out += ['  }', '}', '']
open(os.path.join(APP, 'Resources', 'Resource.designer.cs'), 'w', encoding='utf-8').write('\n'.join(out))
shutil.rmtree(work)
