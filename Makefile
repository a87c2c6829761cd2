SRC   = $(wildcard src/*.cs)
TESTS = $(wildcard tests/*.cs)
EXE   = bin/sacd_extract_GUI.exe

all: $(EXE) stubs/sacd_extract

$(EXE): $(SRC)
	mkdir -p bin
	mcs -out:$@ -pkg:gtk-sharp-2.0 -r:System.Configuration $(SRC)

stubs/sacd_extract: stubs/sacd_extract.c
	gcc -no-pie -O2 -Wall -o $@ $<

bin/tests.dll: $(EXE) $(TESTS)
	mcs -target:library -out:$@ -pkg:gtk-sharp-2.0 -r:System.Configuration -r:/usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll -r:$(EXE) $(TESTS)

run: all
	mono $(EXE)

test: all bin/tests.dll
	home=$$(mktemp -d) && HOME=$$home xvfb-run -a -s "-screen 0 1280x1024x24" nunit-console -nologo bin/tests.dll -noresult; \
	rc=$$?; rm -rf $$home; exit $$rc

clean:
	rm -rf bin stubs/sacd_extract

.PHONY: all run test clean
